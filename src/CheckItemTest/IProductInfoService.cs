/*
 * Contract returning the ProductInfo for a given Context through one method.
 */
namespace Kingdee.BOS.App.Guard.CheckItemTest
{
    public interface IProductInfoService
    {
        ProductInfo GetProuductInfo(Context ctx);
    }
}

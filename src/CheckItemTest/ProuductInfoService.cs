/*
 * Builds a ProductInfo from several CloudEnviorment lookups for the given context: customer name,
 * product instance id, registration number and licence type. It adds the product version from
 * ProductVersionUtils. Missing product objects give empty strings rather than nulls.
 */
using System;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.CheckItemTest
{
    public class ProuductInfoService : IProductInfoService
    {
        /// <summary>
        /// 获取产品信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public ProductInfo GetProuductInfo(Context ctx)
        {
            CloudEnviorment cloudEnv = new CloudEnviorment();

            var kdProduct = cloudEnv.GetKDProductInfo(ctx);

            var simplProduct = cloudEnv.GetKDSimpleProductContext(ctx);

            String customerName = cloudEnv.GetCustomerName(ctx);

           
            // With no simple product context the licence type falls back to "2", which
            // IsDemoVersion below treats as demo.
            string licType = simplProduct!=null?simplProduct.GetLicType():"2";
            string versionInfo = ProductVersionUtils.GetProductVersion();
            return new ProductInfo()
            {
                CustomerName = customerName,
                ProductInstanctId = kdProduct != null ? kdProduct.K3CloudProductInstanceID: string.Empty,
                ProductRegNo = simplProduct != null && simplProduct.ProductRegNO!=null? simplProduct.ProductRegNO:string.Empty,
                IsDemoVersion = licType == "2",
                VersionInfo = versionInfo
            };
        }


    }
}

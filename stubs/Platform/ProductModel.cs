// Stand-in for the host ERP platform: product and licence information, from settings. Not the real platform code.
using Kingdee.BOS.ProductModel;

namespace Kingdee.BOS.ProductModel
{
    public class KDProduct
    {
        public string K3CloudProductInstanceID { get; set; }
    }

    public class KDSimpleProduct
    {
        public string ProductRegNO { get; set; }

        public string LicType { get; set; }

        public string GetLicType()
        {
            return LicType;
        }
    }

    /// <summary>The answer of a product-model call.</summary>
    public class ProductModelResult<T>
    {
        public bool Successful { get; set; }

        public T Result { get; set; }
    }

    /// <summary>
    /// Settings "ProductCustomName", "ProductInstanceId", "ProductRegNO", "ProductLicType". Without
    /// them there is no such information: an empty name, and no (unsuccessful) product.
    /// </summary>
    internal static class ProductSettings
    {
        public static ProductModelResult<string> CustomName()
        {
            string name = Get("ProductCustomName");
            return new ProductModelResult<string> { Successful = name != null, Result = name ?? string.Empty };
        }

        public static ProductModelResult<KDProduct> Product()
        {
            string instanceId = Get("ProductInstanceId");
            return new ProductModelResult<KDProduct>
            {
                Successful = instanceId != null,
                Result = instanceId == null ? null : new KDProduct { K3CloudProductInstanceID = instanceId }
            };
        }

        public static ProductModelResult<KDSimpleProduct> SimpleProduct()
        {
            string regNo = Get("ProductRegNO");
            string licType = Get("ProductLicType");
            bool known = regNo != null || licType != null;
            return new ProductModelResult<KDSimpleProduct>
            {
                Successful = known,
                Result = known ? new KDSimpleProduct { ProductRegNO = regNo, LicType = licType } : null
            };
        }

        private static string Get(string key)
        {
            string value = KDConfiguration.Current.GetAppSettingItemValue(key);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    /// <summary>The management site's product service, as called from another site.</summary>
    public class ProductModelManagerProxy
    {
        public string HostURL { get; set; }

        public ProductModelResult<string> GetProductCustomName(Context ctx)
        {
            return ProductSettings.CustomName();
        }

        public ProductModelResult<KDProduct> GetProductModel(Context ctx, string productId)
        {
            return ProductSettings.Product();
        }

        public ProductModelResult<KDSimpleProduct> GetSimpleProductInfo(Context ctx)
        {
            return ProductSettings.SimpleProduct();
        }
    }
}

namespace Kingdee.BOS.MC.ServiceHelper
{
    /// <summary>The product service, as called on the management site itself.</summary>
    public static class ProductModelManagerHelper
    {
        public static ProductModelResult<string> GetProductCustomName(Context ctx)
        {
            return ProductSettings.CustomName();
        }

        public static ProductModelResult<KDProduct> GetProductModel(Context ctx, string productId, bool loadDetail)
        {
            return ProductSettings.Product();
        }

        public static ProductModelResult<KDSimpleProduct> GetSimpleProductInfo(Context ctx, string productId)
        {
            return ProductSettings.SimpleProduct();
        }
    }
}

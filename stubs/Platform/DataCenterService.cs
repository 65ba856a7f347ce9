// Stand-in for the host ERP platform: data-center information. Not the real platform code.
using System;

namespace Kingdee.BOS.ServiceHelper
{
    public class BusinessDataCenterInfo
    {
        public string TenantId { get; set; }
    }

    public static class DataCenterService
    {
        /// <summary>The data center's tenant from setting "TenantId"; null when it is not set.</summary>
        public static BusinessDataCenterInfo GetBusinessDataCenterInfo(string dbId)
        {
            string tenantId = KDConfiguration.Current.GetAppSettingItemValue("TenantId");
            return string.IsNullOrEmpty(tenantId) ? null : new BusinessDataCenterInfo { TenantId = tenantId };
        }

        /// <summary>Setting "IsPublicCloud" = "true" (default false).</summary>
        public static bool IsPublicCloud()
        {
            return string.Equals(KDConfiguration.Current.GetAppSettingItemValue("IsPublicCloud"), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}

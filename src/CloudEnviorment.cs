/*
 * Fetches product details for the context's tenant: the customer name, the full product model and
 * the simple product info. Each method first fills a missing TenantId on the caller's Context from
 * the business data centre info. It then asks for the data remotely, through a proxy pointed at
 * the configured management site, or in-process when this server is the management site. Failures
 * end as an empty string or null, and the remote paths log their exceptions at debug level.
 */
using System;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard
{
    public class CloudEnviorment
    {
        public string GetCustomerName(Context ctx)
        {
            // This writes into the caller's Context, so later uses see the tenant too. When no
            // data centre info is found, TenantId stays empty and the call still proceeds.
            if (StringUtils.IsEmpty(ctx.TenantId))
            {
                var dcinfo = Kingdee.BOS.ServiceHelper.DataCenterService.GetBusinessDataCenterInfo(ctx.DBId);
                if (dcinfo != null)
                {
                    ctx.TenantId = dcinfo.TenantId;
                }
            }

            var strCustName = string.Empty;
            // Off the management site the name comes over the service proxy, and any exception
            // leaves the empty string as the result.
            if (!KDConfiguration.Current.IsManagementSite)
            {
                var serviceClient = new Kingdee.BOS.MC.ServiceFacade.KDServiceClient.ProductModelManagerProxy();
                serviceClient.HostURL = KDConfiguration.Current.ManagementSiteUrl;

                try
                {
                    strCustName = serviceClient.GetProductCustomName(ctx).Result;
                }
                catch (Exception ex)
                {
                    LogHelper.Debug("get product customname is error in dataencapsulation.stack:{0}", ex.ToString());
                }

                return strCustName;
            }

            try
            {
                // On the management site the helper is called directly, with the same empty-string
                // fallback on failure.
                strCustName = Kingdee.BOS.MC.ServiceHelper.ProductModelManagerHelper.GetProductCustomName(ctx).Result;
                return strCustName;
            }
            catch (Exception ex)
            {
                LogHelper.Debug("getproductcustomname is error in HealthCenterEnviorment.stack:{0}", ex.ToString());
                return strCustName;
            }
        }

        public KDProduct GetKDProductInfo(Context ctx)
        {
            if (StringUtils.IsEmpty(ctx.TenantId))
            {
                var dcinfo = Kingdee.BOS.ServiceHelper.DataCenterService.GetBusinessDataCenterInfo(ctx.DBId);
                if (dcinfo != null)
                {
                    ctx.TenantId = dcinfo.TenantId;
                }
            }

            if (!KDConfiguration.Current.IsManagementSite)
            {
                var serviceClient = new ProductModelManagerProxy();
                serviceClient.HostURL = KDConfiguration.Current.ManagementSiteUrl;

                try
                {
                    // Passes null as the second argument. An unsuccessful result returns null at
                    // once, and an exception falls through to the final null.
                    var result = serviceClient.GetProductModel(ctx, null);
                    if (result.Successful)
                    {
                        return result.Result;
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    LogHelper.Debug("get product customname is error in dataencapsulation.stack:{0}", ex.ToString());
                }
            }
            else
            {
                // This in-process call sits outside any try, so its exceptions reach the caller.
                // An unsuccessful result falls through to null.
                var result = BOS.MC.ServiceHelper.ProductModelManagerHelper.GetProductModel(ctx, null, false);
                if (result.Successful)
                {
                    return result.Result;
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same three steps as GetKDProductInfo but asks for the simple product info.
        /// The remote call takes no second argument, and the local helper gets null.
        /// </summary>
        public KDSimpleProduct GetKDSimpleProductContext(Context ctx)
        {
            if (StringUtils.IsEmpty(ctx.TenantId))
            {
                var dcinfo = Kingdee.BOS.ServiceHelper.DataCenterService.GetBusinessDataCenterInfo(ctx.DBId);
                if (dcinfo != null)
                {
                    ctx.TenantId = dcinfo.TenantId;
                }
            }

            if (!KDConfiguration.Current.IsManagementSite)
            {
                var serviceClient = new ProductModelManagerProxy();
                serviceClient.HostURL = KDConfiguration.Current.ManagementSiteUrl;

                try
                {
                    var result = serviceClient.GetSimpleProductInfo(ctx);
                    if (result.Successful)
                    {
                        return result.Result;
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    LogHelper.Debug("get product customname is error in dataencapsulation.stack:{0}", ex.ToString());
                }
            }
            else
            {
                // As on the full-model path, exceptions here are not caught.
                var result = BOS.MC.ServiceHelper.ProductModelManagerHelper.GetSimpleProductInfo(ctx, null);
                if (result.Successful)
                {
                    return result.Result;
                }
            }

            return null;
        }
    }
}

/*
 * Decides whether this process runs in the guard site's app pool. The pool name from
 * WebSiteAppPoolManager is compared with the constant default, or with the
 * "_guardWebSiteAppPoolName" app setting when that setting is non-empty.
 */
using System;

using Kingdee.BOS.App.Guard.WebSite;
using Kingdee.BOS.Guard.Core.Log;

namespace Kingdee.BOS.App.Guard.WebSite
{
    public class GuardWebSiteValidator : IGuardWebSiteValidator
    {
        public bool IsAvailabledWebSite()
        {
            string pollName = WebSiteAppPoolManager.Current.GetPoolName();
            string guardPoolName = ConstWebSiteAppPool.Guard_WebSite_AppPool_Name;
            if (KDConfiguration.Current != null)
            {
                string customGuardPoolName = KDConfiguration.Current.GetAppSettingItemValue("_guardWebSiteAppPoolName");
                if (!string.IsNullOrEmpty(customGuardPoolName))
                {
                    guardPoolName = customGuardPoolName;
                }
            }
            LogHelper.Debug("get app pool name in  IsAvailabledWebSite,name:{0}", pollName);
            LogHelper.Info(true, "get app pool name in  IsAvailabledWebSite,name:{0}", pollName);
            // string.Equals is ordinal and case-sensitive; because the expected name is never
            // empty, an unresolved pool name, null or empty, never matches.
            return string.Equals(pollName, guardPoolName);
        }
    }
}

/*
 * Builds the controller list from app settings. "_isEnabldeCallerController" set to "false" yields
 * only the always-allow controller. Otherwise the permission and count controllers are each added
 * unless their own setting is "false". When KDConfiguration.Current is null, no condition matches
 * and the list is empty, which CallerControllerHelper treats as allowed.
 */
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Controller
{
    /// <summary>
    /// 调用控制器Provider
    /// </summary>
    public class CallerControllerProvider : ICallerControllerProvider
    {
        /// <summary>
        /// 获取调用者检测器
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public List<ICallerController> GetControllers(Context ctx)
        {
            List<ICallerController> controllerList = new List<ICallerController>();
            if (KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabldeCallerController") == "false")
            {
                controllerList.Add(new CallerEmptyController());
                return controllerList;
            }

            // Any value other than "false" enables the permission check.
            if (KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabldeCallerFunController") != "false")
            {
                controllerList.Add(new CallerFuncPermissionController());
            }

            if (KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabldeCallerCountController") != "false")
            {
                // Any value other than "false" for "_isEnabldeCallerCountController" adds the
                // count check after the permission check, so permission is tested first.
                controllerList.Add(new CallerCountController());
            }

            return controllerList;
        }
    }
}

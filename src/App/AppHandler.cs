/*
 * Runs guard startup and reload on the calling thread. Start does nothing when the
 * "_isEnabledGurad" setting is "false". Otherwise it initializes a DetectionAssemblyService,
 * starts loading, and then clears and reloads the detection items. Reload repeats the same steps
 * without the setting check and uses Reload in place of Intialize and StartLoad. Both methods log
 * exceptions instead of throwing them. Stop does nothing.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using System;

namespace Kingdee.BOS.App.Guard.App
{
    /// <summary>
    /// 基于同步调用的应用程序处理器
    /// </summary>
    public class AppHandler : IAppHandler
    {
        /// <summary>
        /// 启动事件处理器
        /// </summary>
        public virtual void Start()
        {
            try
            {
                LogHelper.Info("guard application start.");
                // The comparison is exact, so a missing configuration, a missing key or any other
                // value such as "False" leaves the guard enabled.
                if (KDConfiguration.Current != null &&
                    KDConfiguration.Current.GetAppSettingItemValue("_isEnabledGurad") == "false")
                {
                    return;
                }
                //加载程序集
                DetectionAssemblyService newAssemblyService = new DetectionAssemblyService();
                // Intialize runs before StartLoad, and detection items are loaded only after
                // assembly loading has started.
                newAssemblyService.Intialize();
                newAssemblyService.StartLoad();
                //加载探测项
                DetectionItemInfoService itemService = new DetectionItemInfoService();
                itemService.Clear();
                itemService.Load();
            }
            catch (Exception exc)
            {
                // The exception is swallowed, so neither a direct caller nor AppAsyncHandler's
                // queued task sees the failure.
                LogHelper.Error(exc, "the guard app start is error.");
            }
        }

        /// <summary>
        /// 重新加载程序集
        /// </summary>
        public virtual void ReloadAssebmly()
        {
            try
            {
                DetectionAssemblyService newAssemblyService = new DetectionAssemblyService();
                newAssemblyService.Reload();
                DetectionItemInfoService itemService = new DetectionItemInfoService();
                itemService.Clear();
                itemService.Load();
            }
            catch (Exception exc)
            {
                LogHelper.Error(exc, "the guard app reload is error.");
            }
        }
        /// <summary>
        /// 停止事件处理器
        /// </summary>
        public virtual void Stop()
        {
        }

      
    }
}

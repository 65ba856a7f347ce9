/*
 * Creates detection assembly loaders and supplies an empty provider. DetectionAssemblyLoader wraps
 * an optional TimerAssemblyLoader. It builds that loader from the plugin and runtime paths given
 * by the provider that DetectionAssemblyPluginProviderFactory selects. If the plugin directory is
 * missing, holds no top-level .dll, or no runtime path can be prepared, the timer loader stays
 * null and StartLoad does nothing. Reload tries the creation again, so DLLs added later can still
 * be picked up. Dispose releases the timer loader and sets it to null, so a later Reload builds a
 * new one.
 */
using Kingdee.BOS.App.Guard.WebSite;
using Kingdee.BOS.AssemblyExtend;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Util;
using System;
using System.IO;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    /// <summary>
    /// 探测程序集加载器工厂
    /// </summary>
    public class DetectionAssemblyLoaderFactory
    {
        /// <summary>
        /// 创建程序集加载器
        /// </summary>
        /// <param name="assemblyContainer"></param>
        /// <returns></returns>
        public static IDetectionAssemblyLoader Create(IAssemblyContainer assemblyContainer)
        {
            return new DetectionAssemblyLoader(assemblyContainer);
        }
    }

    /// <summary>
    /// 探测程序集提供程序空实现类
    /// </summary>
    public class DetectionAssemblyEmptyProvider : IDetectionAssemblyProvider
    {
        /// <summary>
        /// 获取装配容器
        /// </summary>
        /// <returns></returns>
        public IAssemblyContainer GetAssemblyContainer()
        {
            // The empty provider returns null here and for the loader, so code that reads
            // DetectionAssemblyProvider.Current before a successful Intialize gets nulls.
            return null;
        }

        /// <summary>
        /// 获取程序集加载器
        /// </summary>
        /// <returns></returns>
        public IDetectionAssemblyLoader GetDetectionAssembyLoader()
        {
            return null;
        }
    }


    /// <summary>
    /// 自动探测程序集加载器
    /// </summary>
    public class DetectionAssemblyLoader : IDetectionAssemblyLoader
    {
        #region 属性
        /// <summary>
        /// 获取或设置定时器加载器
        /// </summary>
        public TimerAssemblyLoader TimerAssemblyLoader
        {
            get;
            private set;
        }

        /// <summary>
        /// The container is kept so Reload can build a timer loader later with the same container
        /// that was passed to the constructor.
        /// </summary>
        public IAssemblyContainer AssemblyContainer
        {
            get;
            private set;
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造探测程序集加载器实例
        /// </summary>
        /// <param name="assemblyContainer">装配容器</param>
        public DetectionAssemblyLoader(IAssemblyContainer assemblyContainer)
        {
            LogHelper.Debug("the detection assembly loader intialize");
            // This can be null when the plugin directory has no DLLs or the runtime path fails;
            // StartLoad and Reload both allow for that.
            TimerAssemblyLoader = CreateTimerAssemblyLoader(assemblyContainer);
            this.AssemblyContainer = assemblyContainer;

        }
        #endregion

        #region IDetectionAssemblyLoader
        /// <summary>
        /// 开始加载程序集
        /// </summary>
        public void StartLoad()
        {
            if (TimerAssemblyLoader != null)
            {
                TimerAssemblyLoader.Start();
            }
        }
        /// <summary>
        /// 重新加载程序集
        /// </summary>
        public void Reload()
        {
            // If construction failed earlier, creation is retried here. A loader created this way
            // is started and then also reloaded by the next block in the same call.
            if (TimerAssemblyLoader == null)
            {
                LogHelper.Info(true,"create  TimerAssemblyLoader in reload");
                TimerAssemblyLoader = CreateTimerAssemblyLoader(this.AssemblyContainer);
                if (TimerAssemblyLoader != null)
                {
                    TimerAssemblyLoader.Start();
                }
            }
            if (TimerAssemblyLoader != null)
            {
                LogHelper.Info(true, "TimerAssemblyLoader  reload.");
               TimerAssemblyLoader.Reload();
            }
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// 释放资源释放
        /// </summary>
        public void Dispose()
        {
            if (TimerAssemblyLoader != null)
            {
                TimerAssemblyLoader.Dispose();
                // Clearing the reference lets a later Reload create a fresh timer loader instead
                // of using a disposed one.
                TimerAssemblyLoader = null;
            }
        }
        #endregion

        #region 生成
        /// <summary>
        /// 创建定时器
        /// </summary>
        /// <param name="assemblyContainer">装配容器</param>
        /// <returns></returns>
        private TimerAssemblyLoader CreateTimerAssemblyLoader(IAssemblyContainer assemblyContainer)
        {
            TimerAssemblyLoader atomLoader = null;
            IDetectionAssemblyPluginProvider pluginProvider = DetectionAssemblyPluginProviderFactory.Create();
            // The custom provider can return an empty or null path. Directory.Exists is false for
            // both, so that case takes the "dll path not exists" branch.
            string assemblyPluginPath = pluginProvider.GetAssemblyPluginPath();
           
                try
                {
                    if (Directory.Exists(assemblyPluginPath) &&
                        !ListUtils.IsEmpty<string>(Directory.GetFiles(assemblyPluginPath, "*.dll")))
                    {
                        // Getting the runtime path can create directories and write a probe file,
                        // and it returns an empty string when that fails.
                        string assemblyRunTimePath = pluginProvider.GetRuntimePath(assemblyPluginPath);
                        LogHelper.Debug("the detection dll path timer  assembly loader.path:{0}", assemblyPluginPath);
                        LogHelper.Debug("the detection dll path timer  assembly run time.path:{0}", assemblyRunTimePath);

                        LogHelper.Info(true, "the detection dll path timer  assembly run time.path:{0}", assemblyRunTimePath);

                        if (!StringUtils.IsEmpty(assemblyRunTimePath) && Directory.Exists(assemblyPluginPath))
                        {
                            atomLoader = new TimerAssemblyLoader(assemblyContainer, assemblyPluginPath, assemblyRunTimePath);
                        }
                    }
                    else
                    {
                        LogHelper.Info("the detection assembly loader create fail,dll path not exists.dll path:{0}", assemblyPluginPath);
                    }
                }
                catch (Exception exc)
                {
                    // Errors from file system calls or from the TimerAssemblyLoader constructor
                    // end up here, and null is returned.
                    LogHelper.Error(exc, "the detection assembly loader create fail.dll path:{0}", assemblyPluginPath);
                }
            
            return atomLoader;
        }
        #endregion
    }
}

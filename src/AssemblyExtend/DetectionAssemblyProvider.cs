/*
 * Keeps a process-wide Current provider that starts as the empty provider, whose container and
 * loader are null. Intialize replaces Current only when the site validator accepts the site and
 * "_isEnabledGurad" isn't "false". The constructor picks a container: an AssemblyFileContainer
 * whose name handler strips the timer loader's id from file names, or an AssemblyContainer when
 * normal mode is enabled. It then builds the detection loader around that container.
 */
using Kingdee.BOS.App.Guard.DetectionProvider;
using Kingdee.BOS.App.Guard.WebSite;
using Kingdee.BOS.AssemblyExtend;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.Guard.Core.Log;
using System;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    /// <summary>
    /// 探测程序集提供程序
    /// </summary>
    public class DetectionAssemblyProvider : IDetectionAssemblyProvider
    {
        static DetectionAssemblyProvider()
        {
            // Because this runs first, Current isn't null unless SetDetectionAssemblyProvider is
            // later called with null.
            Current = new DetectionAssemblyEmptyProvider();
        }

        /// <summary>
        /// 获取当前的探测程序集的提供程序
        /// </summary>
        public static IDetectionAssemblyProvider Current
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化探测对象集提供程序
        /// </summary>
        public static void Intialize()
        {
            bool isAvailbled = IsAvailabled();
            string poolName = string.Empty;
            if (isAvailbled)
            {
                 // The pool name is used only for logging in both branches.
                 poolName = Kingdee.BOS.App.Guard.WebSite.WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("the detection assmebly intialize.pools:{0}", poolName);
                LogHelper.Info(true, "the detection assmebly intialize.pools:{0}", poolName);
                // The DetectionAssemblyProvider constructor runs here. It builds the container and
                // loader, and that can create plugin runtime directories.
                IDetectionAssemblyProvider provider = ServiceProvider.Current.GetService<IDetectionAssemblyProvider>(new DetectionAssemblyProvider());
                Current = provider;
            }
            else
            {
                poolName = Kingdee.BOS.App.Guard.WebSite.WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("the detection assmebly is not intialize,because the environment is inavailabled.pools:{0}", poolName);
                LogHelper.Info(true, "the detection assmebly is not intialize,because the environment is inavailabled.pools:{0}", poolName);
            }
        }

        /// <summary>
        /// 设置探测程序集提供程序
        /// </summary>
        /// <param name="detectionAssemblyProvider"></param>
        public static void SetDetectionAssemblyProvider(IDetectionAssemblyProvider detectionAssemblyProvider)
        {
            // The value is stored without checks, so it overrides whatever Intialize chose.
            Current = detectionAssemblyProvider;
        }

        /// <summary>
        /// 检查是否可用探测程序集提供程序
        /// </summary>
        /// <returns></returns>
        public static bool IsAvailabled()
        {
            //1、检查当前站点是否可用；
            bool isAvailabled = false;
            IGuardWebSiteValidator guardWebSiteValidator = new GuardWebSiteValidator();
            guardWebSiteValidator = ServiceProvider.Current.GetService<IGuardWebSiteValidator>(guardWebSiteValidator);
            isAvailabled = guardWebSiteValidator.IsAvailabledWebSite();
            // The configuration switch is read only when the site validator accepts the site.
            if (!isAvailabled)
            {
                return false;
            }
            //判断上下文环境要求
            //2、配置文件中的guards中是否进行探测;
            if (KDConfiguration.Current != null &&
                KDConfiguration.Current.GetAppSettingItemValue("_isEnabledGurad") == "false")
            {
                isAvailabled = false;
            }
            else
            {
                isAvailabled = true;
            }
            return isAvailabled;
        }

        #region IDetectionAssemblyProvider

        /// <summary>
        /// 获取或设置装配容器
        /// </summary>
        public IAssemblyContainer AssemblyContainer
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取或设置程序集加载的装配器
        /// </summary>
        public IDetectionAssemblyLoader DetectionAssemblyLoader
        {
            get;
            set;
        }

        /// <summary>
        /// 构建探测程序集提供程序实例类
        /// </summary>
        public DetectionAssemblyProvider()
        {
            IAssemblyContainer assemblyContainer = new AssemblyFileContainer();
            (assemblyContainer as AssemblyFileContainer).GeAssemblyNameByFileNameHandler= this.GetAssemblyName;
            AssemblyContainer = assemblyContainer;
            //检查是否开启常规模式
            if (DetectionItemProviderFactory.IsEnabledNormal())
            {
                // In normal mode the file container and its name handler are dropped, and the
                // loader is built on the plain AssemblyContainer.
                assemblyContainer = new AssemblyContainer();
                AssemblyContainer = assemblyContainer;
            }
            this.DetectionAssemblyLoader = DetectionAssemblyLoaderFactory.Create(assemblyContainer);
        }

        /// <summary>
        /// 获取装配容器
        /// </summary>
        /// <returns></returns>
        public virtual IAssemblyContainer GetAssemblyContainer()
        {
            return AssemblyContainer;
        }

        /// <summary>
        /// 获取探测程序集的加载器
        /// </summary>
        /// <returns></returns>
        public virtual IDetectionAssemblyLoader GetDetectionAssembyLoader()
        {
            return this.DetectionAssemblyLoader;
        }

        /// <summary>
        /// 获取程序集名称
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <returns></returns>
        public virtual string GetAssemblyName(string fileName)
        {
            DetectionAssemblyLoader current = this.DetectionAssemblyLoader as DetectionAssemblyLoader;
            if (current == null)
            {
                return fileName;
            }
            TimerAssemblyLoader timerAssemblyLoader = current.TimerAssemblyLoader;
            if (timerAssemblyLoader == null)
            {
                return fileName;
            }
            string id = timerAssemblyLoader.Id;
            if (string.IsNullOrEmpty(id))
            {
                return fileName;
            }
            // For example, id "abc" and "Foo.abc.dll" give index 3, so "Foo" is returned. Only the
            // first match counts, and a name starting with ".abc" has index 0 and is returned
            // unchanged.
            int index= fileName.IndexOf("."+id);
            if (index > 0)
            {
                string name = fileName.Substring(0, index);
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
            return fileName;
        }
        #endregion
    }
}

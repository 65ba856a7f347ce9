/*
 * Default plugin provider. It resolves the plugin directory like the site provider: Guard/Plugins
 * under the app path's parent, overridden by the check item service path. It picks the runtime
 * directory from three candidates in order. The first is "private" under the plugin directory. The
 * second is the "_guardPluginsRuntimeDirectory" setting, or else GuardPlugins under the execute
 * path. The third is the same setting, or else App_Data/GuardPlugins under the local app path.
 * Each candidate is created if missing and must pass a write-and-delete probe. Any exception
 * empties it and moves on to the next candidate.
 */
using Kingdee.BOS.App.Guard.Utils;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Util;
using System;
using System.IO;
using System.Text;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    /// <summary>
    /// 探测程序集插件提供程序--实际站点模型
    /// </summary>
    public class DetectionAssemblyPluginProvider : IDetectionAssemblyPluginProvider
    {
        #region IDetectionAssemblyPluginProvider
        /// <summary>
        /// 获取探测程序集的插件路径
        /// </summary>
        /// <returns></returns>
        public string GetAssemblyPluginPath()
        {
            string pluginDirctory = PathUtils.GetAppPath();
            //Web_CodeGen/../Guard/Plugins
            string parentDirctory = System.IO.Directory.GetParent(pluginDirctory).FullName;
            // For example, an app path of C:\site\Web gives the default C:\site\Guard\Plugins.
            string path = System.IO.Path.Combine(parentDirctory, "Guard", "Plugins");
            try
            {
                IGuardCheckItemService service = ServiceProvider.Current.GetService<IGuardCheckItemService>(new GuardCheckItemService());
                ResultInfo<string> resultInfo = service.GetCheckItemPath(new Context());
                if (resultInfo.IsSuccessed)
                {
                    string checkItemPath = resultInfo.Result;
                    LogHelper.Info("get check item path:{0}.", checkItemPath);
                    // The service path wins only when the call succeeds and the path is non-empty.
                    // It is created if absent so later existence checks pass.
                    if (!StringUtils.IsEmpty(checkItemPath))
                    {
                        if (Directory.Exists(checkItemPath))
                        {
                            path = checkItemPath;
                        }
                        else
                        {
                            Directory.CreateDirectory(checkItemPath);
                            path = checkItemPath;
                        }
                    }
                }
                else
                {
                    LogHelper.Info("get check item path is failded.");
                }
            }
            catch (Exception exc)
            {
                // Errors, including a failed CreateDirectory, keep the default path.
                LogHelper.Error(exc, "get check item path is error.");
            }
            LogHelper.Info("get detection item  plugins path:{0}.", path);
            return path;
        }

        /// <summary>
        /// 获取探测程序集的运行时路径
        /// </summary>
        /// <param name="assemblyPath">程序集路径</param>
        /// <returns></returns>
        public string GetRuntimePath(string assemblyPath)
        {
            // A missing plugin directory returns empty at once, and none of the fallback locations
            // are tried.
            if (!Directory.Exists(assemblyPath))
            {
                return string.Empty;
            }
            //1.private文件夹
            string path = GetAssemblyPrivatePath(assemblyPath);
            if(string.IsNullOrEmpty(path))
            {
                //配置文件程序集存储
                path = GetRuntimePrivatePath();
            }
            if(string.IsNullOrEmpty(path))
            {
                // When the runtime setting is set, this third step tests the same directory as
                // GetRuntimePrivatePath. It only offers a different location when the setting is
                // empty.
                path = GetAppDataPrivatePath();
            }
            // The result is empty only when all three candidates fail, and DetectionAssemblyLoader
            // then builds no timer loader.
            return path; 
        }

        /// <summary>
        /// 获取程序集仓库
        /// </summary>
        /// <param name="assemblyPath"></param>
        /// <returns></returns>
        public string GetAssemblyPrivatePath(string assemblyPath)
        {
            string path = string.Empty;
            try
            {
                string assemblyRunTimePath = Path.Combine(assemblyPath, "private");
                //检查该目录是否存在，如果不存在就创建
                if (!Directory.Exists(assemblyRunTimePath))
                {
                    Directory.CreateDirectory(assemblyRunTimePath);
                }
                LogHelper.Info(true, "get assembly private path in PluginProvider.path:{0}", assemblyRunTimePath);
                // The name is local time in yyyyMMddHHmmssfff form plus ".txt". OpenOrCreate means
                // a name clash within one millisecond reuses the file instead of throwing.
                string fileName = String.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                string filePath = Path.Combine(assemblyRunTimePath, fileName);
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    byte[] content = System.Text.Encoding.UTF8.GetBytes("the folder of the guard run time plugins.");
                    fs.Write(content, 0, content.Length);
                    fs.Flush();
                }
                // Unlike the custom and site providers, the probe file is removed, so successful
                // checks leave nothing behind.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                // The path is returned only after creating, writing and deleting all succeed. Any
                // exception returns empty so the next candidate is tried.
                path = assemblyRunTimePath;
            }
            catch (Exception exc)
            {
                LogHelper.Error(exc, "test the folder of the guard run time plugins is error.");
                path = string.Empty;
            }
            return path;
        }

       /// <summary>
       /// 获取私有程序集的路径
       /// </summary>
       /// <returns></returns>
        public string GetRuntimePrivatePath()
        {
            string path = string.Empty;
            try
            {
                string rootPath = PathUtils.GetExecutePath();
                string runtimeDirectory = Path.Combine(rootPath, "GuardPlugins");
                if (KDConfiguration.Current != null)
                {
                    string directory = KDConfiguration.Current.GetAppSettingItemValue("_guardPluginsRuntimeDirectory");
                    if(!StringUtils.IsEmpty(directory))
                    {
                        // A non-empty setting replaces the execute-path default entirely, and it
                        // is created below if it doesn't exist.
                        runtimeDirectory = directory;
                    }
                }
                if (!Directory.Exists(runtimeDirectory))
                {
                    Directory.CreateDirectory(runtimeDirectory);
                }
                LogHelper.Info(true, "get runtime private path in PluginProvider.path:{0}",runtimeDirectory);

                string fileName = String.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                string filePath = Path.Combine(runtimeDirectory, fileName);
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    byte[] content = System.Text.Encoding.UTF8.GetBytes("the folder of the guard run time plugins.");
                    fs.Write(content, 0, content.Length);
                    fs.Flush();
                }
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                    path = runtimeDirectory;
            }
            catch (Exception exc)
            {
                LogHelper.Error(exc, "test the execute folder of the guard run time plugins is error.");
                path = string.Empty;
            }
            return path;
        }

        /// <summary>
        /// 获取Appdata的私有路径
        /// </summary>
        /// <returns></returns>
        public string GetAppDataPrivatePath()
        {
            string path = string.Empty;
            try
            {
                string rootPath = PathUtils.GetLocalAppPath();
                // For example, a local app path of C:\site\Web gives
                // C:\site\Web\App_Data\GuardPlugins when the setting is empty.
                string runtimeDirectory = Path.Combine(rootPath,"App_Data","GuardPlugins");
                if (KDConfiguration.Current != null)
                {
                    string directory = KDConfiguration.Current.GetAppSettingItemValue("_guardPluginsRuntimeDirectory");
                    if (!StringUtils.IsEmpty(directory))
                    {
                        runtimeDirectory = directory;
                    }
                }
                if (!Directory.Exists(runtimeDirectory))
                {
                    Directory.CreateDirectory(runtimeDirectory);
                }
                LogHelper.Info(true, "get appdata private path in PluginProvider.path:{0}", runtimeDirectory);

                string fileName = String.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                string filePath = Path.Combine(runtimeDirectory, fileName);
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    byte[] content = System.Text.Encoding.UTF8.GetBytes("the folder of the guard run time plugins.");
                    fs.Write(content, 0, content.Length);
                    fs.Flush();
                }
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                    // Set only after the probe file has been written and deleted without error.
                    path = runtimeDirectory;
            }
            catch (Exception exc)
            {
                LogHelper.Error(exc, "test the execute folder of the guard run plugins is error.");
                path = string.Empty;
            }
            return path;
        }
        #endregion
    }
}

/*
 * Plugin provider for the site layout. The plugin directory defaults to Guard/Plugins under the
 * parent of the app path. A non-empty path returned by the check item service replaces that
 * default and is created if it is missing. The runtime directory is GuardPlugins under the execute
 * path. It is tested by writing a timestamped text file, which is not deleted.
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
    public class DetectionAssemblyPluginInSiteProvider : IDetectionAssemblyPluginProvider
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
            // For example, an app path of C:\site\Web gives the parent C:\site, so the default
            // becomes C:\site\Guard\Plugins.
            string path=System.IO.Path.Combine(parentDirctory, "Guard", "Plugins");
            try
            {
                IGuardCheckItemService service = ServiceProvider.Current.GetService<IGuardCheckItemService>(new GuardCheckItemService());
                ResultInfo<string> resultInfo= service.GetCheckItemPath(new Context());
                if(resultInfo.IsSuccessed)
                {
                    string checkItemPath = resultInfo.Result;
                    LogHelper.Info("get check item path:{0}.", checkItemPath);
                    // The service path is used only when the call succeeds and the path is
                    // non-empty. It is created here, so the loader's later Directory.Exists check
                    // passes.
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
            catch(Exception exc)
            {
                // Any exception, including one from CreateDirectory, leaves the default
                // Guard/Plugins path in place.
                LogHelper.Error(exc, "get check item path is error.");
            }
            LogHelper.Info("get detection item  plugins path:{0}.", path);
            return path;
        }

        /// <summary>
        /// 获取探测程序集的运行时路径
        /// 存储在guard目录下GuardPlugins
        /// </summary>
        /// <param name="assemblyPath">程序集路径</param>
        /// <returns></returns>
        public string GetRuntimePath(string assemblyPath)
        {
            string path = string.Empty;
            // A missing plugin directory gives an empty result, and GuardPlugins is then not
            // created.
            if (!Directory.Exists(assemblyPath))
            {
                return path;
            }
            try
            {
                string rootPath = PathUtils.GetExecutePath();
                path = Path.Combine(rootPath, "GuardPlugins");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
              
                string fileName = String.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                string filePath = Path.Combine(path, fileName);
                // The probe file stays in GuardPlugins, so each successful call adds one more
                // timestamped file.
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    byte[] content = System.Text.Encoding.UTF8.GetBytes("the folder of the guard run time plugins.");
                    fs.Write(content, 0, content.Length);
                    fs.Flush();
                }
            }
            catch (Exception exc)
            {
                LogHelper.Error(exc, "test the execute folder of the guard run time plugins is error.");
                path = string.Empty;
            }
            return path;
        }
        #endregion
    }
}

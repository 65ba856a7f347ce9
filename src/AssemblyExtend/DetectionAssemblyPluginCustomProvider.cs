/*
 * Plugin provider whose plugin directory comes from the "_guardPluginsDirectory" setting. Its
 * runtime directory is a "private" subfolder of that directory. GetRuntimePath checks the
 * subfolder is writable by writing a timestamped text file and leaves that file in place.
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
    /// 定制化的探测程序集插件提供程序--只包含插件的运行路径和插件的路径
    /// </summary>
    public class DetectionAssemblyPluginCustomProvider : IDetectionAssemblyPluginProvider
    {
        #region IDetectionAssemblyPluginProvider
        /// <summary>
        /// 获取客户自定义的探测程序集的插件的路径
        /// </summary>
        /// <returns></returns>
        public string GetAssemblyPluginPath()
        {
            if (KDConfiguration.Current != null)
            {
                // The value is returned unchanged, so an unset key gives whatever
                // GetAppSettingItemValue returns for a missing item.
                string path = KDConfiguration.Current.GetAppSettingItemValue("_guardPluginsDirectory");
                return path;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取指定的探测程序集的插件运行时的路径
        /// </summary>
        /// <param name="assemblyPath">程序集路径</param>
        /// <returns></returns>
        public string GetRuntimePath(string assemblyPath)
        {
            if (!Directory.Exists(assemblyPath))
            {
                // If the plugin directory doesn't exist, no "private" folder is created.
                return string.Empty;
            }
            string assemblyRunTimePath = Path.Combine(assemblyPath, "private");
            
                try
                {
                    if (!Directory.Exists(assemblyRunTimePath))
                    {
                        Directory.CreateDirectory(assemblyRunTimePath);
                    }
                    // The name is local time in yyyyMMddHHmmssfff form, 17 digits plus ".txt".
                    // With OpenOrCreate, two calls in the same millisecond write into the same
                    // file instead of failing.
                    string fileName = String.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                    string filePath = Path.Combine(assemblyRunTimePath, fileName);
                    using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                    {
                        byte[] content = System.Text.Encoding.UTF8.GetBytes("the folder of the guard run time plugins.");
                        fs.Write(content, 0, content.Length);
                        fs.Flush();
                    }
                }
                catch (Exception exc)
                {
                    LogHelper.Error(exc, "test the folder of the guard run time plugins is error.");
                    // Any failure gives an empty runtime path, and DetectionAssemblyLoader then
                    // creates no timer loader.
                    assemblyRunTimePath = string.Empty;
                }
            
            return assemblyRunTimePath;
        }
        #endregion
    }
}

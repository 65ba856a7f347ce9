/*
 * Resolves directories from an assembly's CodeBase, converted to a local path through Uri.
 * HostingEnvironment.IsHosted decides the branch: outside ASP.NET hosting, the folder of the
 * calling assembly is used; when hosted, the folder of this class's assembly is used. For a web
 * app, that folder is normally bin, and GetWebAppPath steps up one level to the application root.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.Hosting;

namespace Kingdee.BOS.App.Guard.Utils
{
    public class PathUtils
    {
        public static string GetAppPath()
        {
            if (!HostingEnvironment.IsHosted)
            {
                // Called from inside this class, so GetCallingAssembly in GetLocalAppPath sees
                // this assembly and the result is this assembly's folder, not the external
                // caller's.
                return GetLocalAppPath();
            }
            return GetWebAppPath();
        }

        /// <summary>
        /// 本地应用路径,父级目录
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAppPath()
        {
            // GetCallingAssembly depends on the immediate caller, so JIT inlining of the caller
            // can change which assembly is reported.
            Assembly assembly = Assembly.GetCallingAssembly();
            var localPath = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
            return localPath;
        }

        /// <summary>
        /// Web应用路径，父级目录
        /// </summary>
        /// <returns></returns>
        public static string GetWebAppPath()
        {
            var localPath = new Uri((typeof(PathUtils).Assembly).CodeBase).LocalPath;
            // Example: an assembly in site\bin gives site\bin from GetDirectoryName and then site
            // from GetParent.
            string appDirectory = Directory.GetParent(Path.GetDirectoryName(localPath)).FullName;
            return appDirectory;
        }

        /// <summary>
        /// 任何类型的应用，获取当前运行应用的路径
        /// 父级：Bin完整目录
        /// </summary>
        /// <returns></returns>
        public static string GetExecutePath()
        {
            if (!HostingEnvironment.IsHosted)
            {
                // Unlike GetAppPath, this reads the calling assembly directly, so it reports the
                // external caller's folder.
                Assembly assembly = Assembly.GetCallingAssembly();
                var localPath = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
                return localPath;
            }
            var curLocalPath = new Uri((typeof(PathUtils).Assembly).CodeBase).LocalPath;
            return Path.GetDirectoryName(curLocalPath);
        }
    }
}

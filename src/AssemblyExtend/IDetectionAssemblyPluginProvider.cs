using Kingdee.BOS.AssemblyExtend;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    /// <summary>
    /// Locates diagnostic plugin assemblies and where they end up at runtime.
    /// </summary>
    public interface IDetectionAssemblyPluginProvider
    {
        /// <summary>
        /// 获取插件存放路径，扫描该路径下的插件程序
        /// </summary>
        /// <returns></returns>
        string GetAssemblyPluginPath();
        /// <summary>
        /// 获取插件存放路径加载到应用程序目录后，应用程序所在的目录
        /// </summary>
        /// <param name="assemblyPath">bin目录下存放插件程序集的目录</param>
        /// <returns></returns>
        string GetRuntimePath(string assemblyPath);
    }
}

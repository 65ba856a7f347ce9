// Stand-in for the host ERP platform: where plug-in assemblies are found by name. Not the real platform code.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;

namespace Kingdee.BOS.AssemblyExtend
{
    public interface IAssemblyContainer
    {
        /// <summary>The assembly of that name, or null when it is unknown.</summary>
        Assembly GetAssembly(string assemblyName);
    }

    /// <summary>A container the TimerAssemblyLoader puts the assemblies it loads into.</summary>
    internal interface IAssemblyRegistry
    {
        void Add(string fileName, Assembly assembly);
    }

    /// <summary>
    /// Holds assemblies loaded from files, each under the logical name that
    /// GeAssemblyNameByFileNameHandler gives for its file name (without it: the file name less ".dll").
    /// They also answer the AppDomain's requests for assemblies of those names.
    /// </summary>
    public class AssemblyFileContainer : IAssemblyContainer, IAssemblyRegistry
    {
        private readonly ConcurrentDictionary<string, Assembly> _assemblies =
            new ConcurrentDictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public AssemblyFileContainer()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => GetAssembly(args.Name);
        }

        public Func<string, string> GeAssemblyNameByFileNameHandler { get; set; }

        public Assembly GetAssembly(string assemblyName)
        {
            Assembly assembly;
            return _assemblies.TryGetValue(AssemblyNames.Simple(assemblyName), out assembly) ? assembly : null;
        }

        void IAssemblyRegistry.Add(string fileName, Assembly assembly)
        {
            Func<string, string> handler = GeAssemblyNameByFileNameHandler;
            string name = handler != null ? handler(fileName) : fileName;
            _assemblies[AssemblyNames.Simple(name)] = assembly;
        }
    }

    /// <summary>
    /// The normal container: assemblies a TimerAssemblyLoader loaded into it, else those loaded in the
    /// AppDomain, else a "name.dll" in the program's base folder (or its bin folder).
    /// </summary>
    public class AssemblyContainer : IAssemblyContainer, IAssemblyRegistry
    {
        private readonly ConcurrentDictionary<string, Assembly> _loaded =
            new ConcurrentDictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public Assembly GetAssembly(string assemblyName)
        {
            string name = AssemblyNames.Simple(assemblyName);
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Assembly assembly;
            if (_loaded.TryGetValue(name, out assembly))
            {
                return assembly;
            }
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(loaded.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in new[] { Path.Combine(baseDir, name + ".dll"), Path.Combine(baseDir, "bin", name + ".dll") })
            {
                if (File.Exists(file))
                {
                    return Assembly.LoadFrom(file);
                }
            }
            return null;
        }

        void IAssemblyRegistry.Add(string fileName, Assembly assembly)
        {
            _loaded[assembly.GetName().Name] = assembly;
        }
    }

    internal static class AssemblyNames
    {
        /// <summary>"Check, Version=..." or "Check.dll" gives "Check".</summary>
        public static string Simple(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                return string.Empty;
            }
            string name = assemblyName.Split(',')[0].Trim();
            return name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }
    }
}

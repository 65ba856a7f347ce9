// Stand-in for the host ERP platform: loads plug-in DLLs from a folder and watches it. Not the real platform code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.AssemblyExtend
{
    /// <summary>
    /// Copies each *.dll of the plug-in folder to the runtime folder as "name.&lt;Id&gt;.dll" (a changed
    /// DLL as "name.&lt;Id&gt;.&lt;n&gt;.dll", so no loaded copy is overwritten), loads the copy and puts it in
    /// the container; the originals stay replaceable. A timer rescans every
    /// "AssemblyLoaderIntervalSeconds" (default 60) seconds; Reload rescans at once.
    /// </summary>
    public class TimerAssemblyLoader : IDisposable
    {
        private readonly IAssemblyContainer _container;
        private readonly string _pluginPath;
        private readonly string _runtimePath;
        private readonly Dictionary<string, string> _stamps = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private Timer _timer;
        private int _version;
        private bool _disposed;

        public TimerAssemblyLoader(IAssemblyContainer container, string pluginPath, string runtimePath)
        {
            _container = container;
            _pluginPath = pluginPath;
            _runtimePath = runtimePath;
            Id = Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>This loader's mark in the runtime file names.</summary>
        public string Id { get; private set; }

        public void Start()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                Scan();
                if (_timer == null)
                {
                    int seconds;
                    if (!int.TryParse(KDConfiguration.Current.GetAppSettingItemValue("AssemblyLoaderIntervalSeconds"), out seconds) || seconds <= 0)
                    {
                        seconds = 60;
                    }
                    _timer = new Timer(state => OnTimer(), null, seconds * 1000, seconds * 1000);
                }
            }
        }

        public void Reload()
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    Scan();
                }
            }
        }

        private void OnTimer()
        {
            try
            {
                Reload();
            }
            catch (Exception ex)
            {
                Logger.Error("AssemblyLoader", "the plug-in folder could not be scanned: " + _pluginPath, ex);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void Scan()
        {
            if (!Directory.Exists(_pluginPath))
            {
                return;
            }
            Directory.CreateDirectory(_runtimePath);
            foreach (string source in Directory.GetFiles(_pluginPath, "*.dll"))
            {
                try
                {
                    FileInfo info = new FileInfo(source);
                    string stamp = info.Length + ":" + info.LastWriteTimeUtc.Ticks;
                    string oldStamp;
                    bool known = _stamps.TryGetValue(source, out oldStamp);
                    if (known && oldStamp == stamp)
                    {
                        continue;
                    }
                    string name = Path.GetFileNameWithoutExtension(source);
                    string target = Path.Combine(_runtimePath, known ? name + "." + Id + "." + (++_version) + ".dll" : name + "." + Id + ".dll");
                    File.Copy(source, target, true);
                    _stamps[source] = stamp;
                    Assembly assembly = Assembly.LoadFile(Path.GetFullPath(target));
                    IAssemblyRegistry registry = _container as IAssemblyRegistry;
                    if (registry != null)
                    {
                        registry.Add(Path.GetFileName(target), assembly);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("AssemblyLoader", "the plug-in could not be loaded: " + source, ex);
                }
            }
        }
    }
}

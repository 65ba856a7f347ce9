/*
 * Contract for a disposable loader that starts loading assemblies and can reload them.
 */
using Kingdee.BOS.AssemblyExtend;
using System;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    public interface IDetectionAssemblyLoader : IDisposable
    {
        void StartLoad();
        void Reload();
    }
}

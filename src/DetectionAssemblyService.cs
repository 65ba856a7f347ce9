/*
 * Forwards assembly loading to the current DetectionAssemblyProvider. Intialize sets up the
 * provider. StartLoad and Reload ask the provider's Current instance for its loader and call
 * through to it, doing nothing when no loader is returned. Both dereference Current without
 * checking it.
 */
using Kingdee.BOS.App.Guard.AssemblyExtend;
using Kingdee.BOS.Guard.Core.Log;

namespace Kingdee.BOS.App.Guard
{
    public class DetectionAssemblyService
    {
        public void StartLoad()
        {
            // Current is used without a null check here, unlike in DetectionItemProvider.GetType.
            IDetectionAssemblyProvider provider = DetectionAssemblyProvider.Current;
            IDetectionAssemblyLoader assLoader = provider.GetDetectionAssembyLoader();
            if (assLoader != null)
            {
                LogHelper.Debug("DetectionAssemblyService start load.");
                assLoader.StartLoad();
            }
        }

        public void Reload()
        {
            IDetectionAssemblyProvider provider = DetectionAssemblyProvider.Current;
            IDetectionAssemblyLoader assLoader = provider.GetDetectionAssembyLoader();
            if (assLoader != null)
            {
                LogHelper.Debug("DetectionAssemblyService  reload.");
                assLoader.Reload();
            }
        }

        public void Intialize()
        {
            DetectionAssemblyProvider.Intialize();
        }
    }
}

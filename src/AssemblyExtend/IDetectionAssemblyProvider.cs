/*
 * Supplies an assembly container and a detection assembly loader, each through its own method.
 */
using Kingdee.BOS.AssemblyExtend;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    public interface IDetectionAssemblyProvider
    {
        IAssemblyContainer GetAssemblyContainer();

        IDetectionAssemblyLoader GetDetectionAssembyLoader();
    }
}

/*
 * Resolves an IDetectionItem, IDetector or IRepairer from a type full name string, one method per
 * kind.
 */
using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.DetectionProvider
{
    public interface IDetectionItemProvider
    {
        IDetectionItem GetDetectionItem(string typeFulleName);

        IDetector GetDetector(string typeFulleName);

        IRepairer GetRepairer(string typeFulleName);
    }
}

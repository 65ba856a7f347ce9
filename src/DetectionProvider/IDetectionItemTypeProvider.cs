/*
 * Counterpart of IDetectionItemProvider that takes a DetectionItemInfo instead of a type name and
 * returns the IDetectionItem, IDetector or IRepairer for it.
 */
using Kingdee.BOS.DataCenterContainer;
using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.DetectionProvider
{
    public interface IDetectionItemTypeProvider
    {
        IDetectionItem GetDetectionItem(Kingdee.BOS.Guard.Core.Detection.DetectionItemInfo detectionItemInfo);

        IDetector GetDetector(Kingdee.BOS.Guard.Core.Detection.DetectionItemInfo detectionItemInfo);

        IRepairer GetRepairer(Kingdee.BOS.Guard.Core.Detection.DetectionItemInfo detectionItemInfo);
    }
}

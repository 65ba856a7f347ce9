/*
 * Contract for a repository that returns all detection item infos as a list.
 */
using Kingdee.BOS.AssemblyExtend;
using Kingdee.BOS.Guard.Core.Detection;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Guard.Data
{
    public interface IDetectionItemInfoRepository
    {
        List<DetectionItemInfo> GetAllItems();
    }
}

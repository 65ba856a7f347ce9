// Test data: detectors and a repairer loaded as a guard plug-in.
using System;
using System.Threading;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;

namespace TestDetectors
{
    /// <summary>
    /// Implements IDetectionItem with both Check and Repair, and each succeeds with status 1.
    /// </summary>
    public class PassDetector : IDetectionItem
    {
        public DetectionResult Check(DetectionContext context)
        {
            return new DetectionResult() { IsSuccessed = true, Status = 1, Message = "pass" };
        }

        public RepairedResult Repair(DetectionContext context)
        {
            return new RepairedResult() { IsSuccessed = true, Status = 1, Message = "repaired" };
        }
    }

    /// <summary>
    /// Check reports a failure with status -1 and RepairStatus 2.
    /// </summary>
    public class FailDetector : IDetector
    {
        public DetectionResult Check(DetectionContext context)
        {
            return new DetectionResult() { IsSuccessed = false, Status = -1, RepairStatus = 2, Message = "fail" };
        }
    }

    /// <summary>
    /// Check throws instead of returning a result.
    /// </summary>
    public class ThrowDetector : IDetector
    {
        public DetectionResult Check(DetectionContext context)
        {
            throw new InvalidOperationException("detector broke");
        }
    }

    /// <summary>
    /// Check blocks its thread for 15 seconds before passing.
    /// </summary>
    public class SlowDetector : IDetector
    {
        public DetectionResult Check(DetectionContext context)
        {
            Thread.Sleep(15000);
            return new DetectionResult() { IsSuccessed = true, Status = 1, Message = "slow" };
        }
    }
}

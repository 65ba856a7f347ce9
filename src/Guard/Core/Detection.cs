/*
 * Declares the detector and repairer contracts that a detection item implements, plus the context,
 * result and item-info models that detection and repair pass around. DetectionContext reads the
 * per-item timeout from configuration.
 */
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Guard.Core
{
    /// <summary>
    /// 检测器
    /// </summary>
    public interface IDetector
    {
        DetectionResult Check(DetectionContext context);
    }

    /// <summary>
    /// 修复器
    /// </summary>
    public interface IRepairer
    {
        RepairedResult Repair(DetectionContext context);
    }

    /// <summary>
    /// 检测项目：可检测亦可修复
    /// </summary>
    public interface IDetectionItem : IDetector, IRepairer
    {
    }
}

namespace Kingdee.BOS.Guard.Core.Detection
{
    /// <summary>
    /// 检测上下文
    /// </summary>
    public class DetectionContext
    {
        /// <summary>
        /// This context holds the data center context that a detector or repairer runs against.
        /// </summary>
        public Context DataCenterContext { get; set; }

        /// <summary>
        /// 单个检测项目超时时间（秒），未配置时为0，由线程池的默认值决定
        /// </summary>
        public int GetSingleDetectionTimeOut(Context ctx)
        {
            // TryParse writes 0 when the setting is missing or not a number, so "120" gives 120
            // and "abc" gives 0. Negative numbers pass through unchanged.
            int timeOut = 0;
            if (KDConfiguration.Current != null)
            {
                int.TryParse(KDConfiguration.Current.GetAppSettingItemValue("_guardSingleDetectionTimeOut"), out timeOut);
            }
            return timeOut;
        }
    }

    public class DetectionResult
    {
        public bool IsSuccessed { get; set; }

        public int Status { get; set; }

        public int RepairStatus { get; set; }

        public string Message { get; set; }
    }

    public class RepairedResult
    {
        public bool IsSuccessed { get; set; }

        public int Status { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// 检测项目信息
    /// </summary>
    public class DetectionItemInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string VersionId { get; set; }

        public string DetectTypeName { get; set; }

        public string RepairTypeName { get; set; }

        public string AssembyleName { get; set; }

        public string DetectAssembyleName { get; set; }

        public string RepairAssembyleName { get; set; }

        public JSONObject Data { get; set; }

        /// <summary>
        /// Each key maps to its own list of analysis items.
        /// </summary>
        public Dictionary<string, List<AnalysisItem>> AnalysisList { get; set; }

        public string DomainId { get; set; }

        public string SubSystemId { get; set; }

        public string BusinessObjectId { get; set; }

        public string CheckPoint { get; set; }

        public string DatabaseType { get; set; }
    }

    /// <summary>
    /// 智能分析项
    /// </summary>
    public class AnalysisItem
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string MessageDesc { get; set; }
    }
}

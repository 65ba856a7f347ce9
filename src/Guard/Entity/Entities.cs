/*
 * Data shapes for guard calls. An instruction names the operation and its parameters, async start
 * and status results carry a worker handle, and detection and repair results are given per call
 * and per item. The file also holds numeric result and error codes, a fixed execute-type value,
 * and the argument records used to start and track worker threads with a timeout and an error
 * callback.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.Guard.Entity
{
    /// <summary>
    /// 调用指令：Ope 为 DETECT/REPAIR/STARTUPDATE，Paras["ids"] 为以逗号分隔的检测项目id
    /// </summary>
    public class CallInstruction
    {
        public string Ope { get; set; }

        public bool IsAsyn { get; set; }

        public Dictionary<string, string> Paras { get; set; }
    }

    /// <summary>
    /// 启动异步工作任务的回馈，Handle 为工作者句柄
    /// </summary>
    public class AsyncWrokerStartResult : ResultInfo
    {
        public string Handle { get; set; }
    }

    /// <summary>
    /// 异步工作任务的执行状态
    /// </summary>
    public class AsyncWorkerResult : ResultInfo
    {
        public string Handle { get; set; }

        public bool IsCompleted { get; set; }

        public string DetectionResultId { get; set; }
    }

    public class DetectionCallResult
    {
        public bool IsSuccessed { get; set; }

        /// <summary>
        /// IsPartSuccessed starts true while IsSuccessed starts false, so a new result counts as
        /// partly successful until something clears it.
        /// </summary>
        public bool IsPartSuccessed { get; set; } = true;

        public long ElapsedMS { get; set; }

        public List<ItemDetectionResult> ItemResults { get; set; }
    }

    public class ItemDetectionResult
    {
        public string Id { get; set; }

        public bool IsDetail { get; set; }

        public bool IsSuccessed { get; set; }

        public int Status { get; set; }

        public int RepairStatus { get; set; }

        public int Code { get; set; }

        public string Message { get; set; }

        public string ErrorMessage { get; set; }

        public long ElapsedMS { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }
    }

    public class RepairCallResult
    {
        public bool IsSuccessed { get; set; }

        /// <summary>
        /// This defaults to true, as in DetectionCallResult.
        /// </summary>
        public bool IsPartSuccessed { get; set; } = true;

        public long ElapsedMS { get; set; }

        public List<ItemRepairResult> ItemResults { get; set; }
    }

    public class ItemRepairResult
    {
        public string Id { get; set; }

        public bool IsSuccessed { get; set; }

        public int Status { get; set; }

        public int Code { get; set; }

        public string Message { get; set; }

        public long ElapsedMS { get; set; }
    }

    /// <summary>
    /// 检测项目结果代码，与同步检测的代码一致
    /// </summary>
    public static class RepairStateCode
    {
        public const int DetectionException = 1;

        public const int DetectionUncertain = 2;

        public const int DetectionOvertime = 3;
    }

    public static class NoneDBCheckItemSynCode
    {
        /// <summary>
        /// 检测项目已由其他站点升级
        /// </summary>
        public const int Upgraded = 10005;
    }

    public static class ErrorCode
    {
        public const int Denied = 10002;
    }

    public enum GuardOperation
    {
        /// <summary>
        /// The enum values are implicitly 0, 1 and 2, in declaration order.
        /// </summary>
        CallUrl,
        CallFrom,
        CallDll,
    }
}

namespace Kingdee.BOS.Guard.Entity.Enums
{
    /// <summary>
    /// 检测执行方式：自动执行为"0"，手工执行为"1"
    /// </summary>
    public sealed class GuardExecuteType
    {
        /// <summary>
        /// AutoExcute is the only instance defined here, and its ToString gives "0". Because the
        /// constructor is private, no other value can be created outside this class, and instances
        /// compare by reference.
        /// </summary>
        public static readonly GuardExecuteType AutoExcute = new GuardExecuteType("0");

        private readonly string _value;

        private GuardExecuteType(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace Kingdee.BOS.Guard.Entity.KDThreadEntity
{
    public class KDInitThreadArgs
    {
        /// <summary>
        /// 超时时间（秒）
        /// </summary>
        public int TimeOut { get; set; }

        public string PackageId { get; set; }

        public Action<KDThreadCallBackArgs> ErrorCallBack { get; set; }

        public Action ThreadAction { get; set; }
    }

    public class KDThreadCallBackArgs
    {
        public string Id { get; set; }

        public string PackageId { get; set; }

        public bool IsSuccessed { get; set; }

        public string Message { get; set; }
    }

    public class KDThreadStateArgs
    {
        public string Id { get; set; }

        /// <summary>
        /// Besides the thread, this record repeats the package id, timeout and error callback of
        /// the init arguments, keeps them in KDThreadParaItem, and stores a start time.
        /// </summary>
        public System.Threading.Thread Thread { get; set; }

        public string PackageId { get; set; }

        public Action<KDThreadCallBackArgs> ErrorCallBack { get; set; }

        public int TimeOut { get; set; }

        public KDInitThreadArgs KDThreadParaItem { get; set; }

        public DateTime StartTime { get; set; }
    }
}

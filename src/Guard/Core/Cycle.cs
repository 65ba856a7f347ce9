/*
 * Defines the execution cycle, notifier and detection result models, and two helpers.
 * GuardScheduleTime computes the next run: LoadData parses the weekday or month-day list for its
 * unit, and GetNextDateTime scans day by day from today for the first match after now. CacheUtil
 * is a process-wide store keyed by data center, region and key, where each entry carries an
 * absolute expiry time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Guard.Core.Cycle
{
    /// <summary>
    /// 执行周期单位
    /// </summary>
    public enum ExecuteIntervalUnit
    {
        None = 0,
        Day = 1,
        Week = 2,
        Month = 3,
    }

    /// <summary>
    /// 执行周期状态：0 未运行（初始），1 运行中，2 失败
    /// </summary>
    public enum ExecuteStatus
    {
        Disable = 0,
        Runing = 1,
        Failed = 2,
    }

    /// <summary>
    /// 检测执行周期
    /// </summary>
    public class GuardExecuteCycle
    {
        public string Id { get; set; }

        public ExecuteIntervalUnit Unit { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime ExecuteTime { get; set; }

        public bool IsEndDate { get; set; }

        public string WeekDays { get; set; }

        public string MonthDays { get; set; }

        public string Status { get; set; }

        public bool IsEnable { get; set; }

        public string Description { get; set; }

        public GuardExecuteNotifier Notifier { get; set; }
    }

    /// <summary>
    /// 检测结果通知人
    /// </summary>
    public class GuardExecuteNotifier
    {
        public string Id { get; set; }

        public string CycleId { get; set; }

        public string NotifierIds { get; set; }

        public string NotifierNames { get; set; }
    }

    /// <summary>
    /// 检测结果
    /// </summary>
    public class GuardDetectResult
    {
        public string Id { get; set; }

        public string ExecuteType { get; set; }

        public string WorkId { get; set; }

        public string Result { get; set; }

        public DateTime DetectTime { get; set; }

        public string DetectTypeName { get; set; }

        public string DetailLog { get; set; }

        public List<GuardDetectDetail> DetectDetail { get; set; }
    }

    /// <summary>
    /// 检测结果明细
    /// </summary>
    public class GuardDetectDetail
    {
        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public string DetailResult { get; set; }

        public string DetectName { get; set; }

        public string DetectNumber { get; set; }

        public string ItemId { get; set; }

        public string DetectTypeName { get; set; }

        public string RepairSuggest { get; set; }

        public string RepairLink { get; set; }

        public string DetectDsc { get; set; }

        public string Message { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// 可选的通知用户
    /// </summary>
    public class NotifyUser
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public string UserAccount { get; set; }

        public bool IsSelected { get; set; }

        public bool IsSysAdmin { get; set; }
    }

    public class NotifyUserCollection : List<NotifyUser>
    {
    }

    /// <summary>
    /// 按执行周期单位计算下一次执行时间
    /// </summary>
    public class GuardScheduleTime
    {
        private readonly ExecuteIntervalUnit _unit;

        /// <summary>
        /// This set is empty until LoadData runs, and while it is empty Week and Month units never
        /// match.
        /// </summary>
        private HashSet<int> _days = new HashSet<int>();

        /// <summary>
        /// The constructor is private, so instances come only from GetInstance, which creates a new
        /// one each call with nothing shared between them.
        /// </summary>
        private GuardScheduleTime(ExecuteIntervalUnit unit)
        {
            _unit = unit;
        }

        public static GuardScheduleTime GetInstance(ExecuteIntervalUnit unit)
        {
            return new GuardScheduleTime(unit);
        }

        /// <summary>
        /// 周：星期几列表（0或7为星期日，1为星期一…）；月：几号列表；以逗号分隔
        /// </summary>
        public void LoadData(string days)
        {
            _days = new HashSet<int>();
            // Commas, semicolons and spaces all separate entries, and non-numbers are dropped. For
            // a weekly unit "1,3;7" gives {1, 3, 0}. Month days are not range-checked, so 31
            // matches only 31-day months and 0 never matches.
            foreach (var day in (days ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int value;
                if (int.TryParse(day, out value))
                {
                    // Week values are reduced modulo 7 so that 7 becomes Sunday's 0. A negative
                    // value stays negative and never matches.
                    _days.Add(_unit == ExecuteIntervalUnit.Week ? value % 7 : value);
                }
            }
        }

        /// <summary>
        /// 下一次执行时间：now之后第一个符合周期的日期，时刻取配置的执行时间
        /// </summary>
        public DateTime GetNextDateTime(DateTime executeTime, DateTime now)
        {
            // Only the time of day of executeTime is used, and its date part is ignored.
            DateTime next = now.Date.Add(executeTime.TimeOfDay);
            // Up to 1465 consecutive days are tried, starting today. Any valid weekday or month
            // day is reached long before that limit.
            for (int i = 0; i <= 366 * 4; i++, next = next.AddDays(1))
            {
                // The comparison is strictly later than now. With executeTime 09:00, now Monday
                // 09:30 and a Day unit, today's 09:00 is passed and Tuesday 09:00 is returned.
                // With weekly {3} and now Monday 08:00, Wednesday 09:00 is returned.
                if (next > now && IsMatch(next))
                {
                    return next;
                }
            }
            // MaxValue means no run is due: the unit is None, or no listed day exists, such as day
            // 0 or 40.
            return DateTime.MaxValue;
        }

        private bool IsMatch(DateTime date)
        {
            switch (_unit)
            {
                case ExecuteIntervalUnit.Day:
                    return true;
                case ExecuteIntervalUnit.Week:
                    // DayOfWeek numbers Sunday as 0, which is why LoadData maps 7 to 0.
                    return _days.Contains((int)date.DayOfWeek);
                case ExecuteIntervalUnit.Month:
                    return _days.Contains(date.Day);
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// 按数据中心缓存对象，带过期时间；未命中返回null
    /// </summary>
    public static class CacheUtil
    {
        /// <summary>
        /// Each value is stored with an absolute expiry time. Expired entries are not removed on
        /// read; they stay until they are overwritten or cleared.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<object, DateTime>> _cache = new ConcurrentDictionary<string, Tuple<object, DateTime>>();

        public static object GetCache(string dbId, string region, string key)
        {
            Tuple<object, DateTime> item;
            // The expiry is compared with local DateTime.Now, and an expired or missing entry
            // reads as null.
            if (_cache.TryGetValue(GetKey(dbId, region, key), out item) && item.Item2 > DateTime.Now)
            {
                return item.Item1;
            }
            return null;
        }

        public static void SetCache(string dbId, string region, string key, object value, TimeSpan timeSpan)
        {
            // Setting a key again replaces its value and restarts its expiry from now.
            _cache[GetKey(dbId, region, key)] = Tuple.Create(value, DateTime.Now.Add(timeSpan));
        }

        public static void ClearCache(string dbId, string region, string key)
        {
            Tuple<object, DateTime> item;
            _cache.TryRemove(GetKey(dbId, region, key), out item);
        }

        private static string GetKey(string dbId, string region, string key)
        {
            // For example, ("db1", "r", "k") gives "db1|r|k", and null parts join as empty text.
            return dbId + "|" + region + "|" + key;
        }
    }
}

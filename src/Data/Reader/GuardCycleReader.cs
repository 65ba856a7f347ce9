/*
 * Loads the guard-cycle settings, the notification candidates and the detection history for the
 * current context. Reader returns the one configured cycle joined with its notifier row and caches
 * it per database for five minutes. GuardCycleWriter clears that same region and key after it
 * writes the cycle. GetNotifyUserCol builds on Reader to mark each enabled user as a chosen
 * notifier or as a system administrator. GetAllDetectResult lists stored results newest first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Guard.Data.Reader;
using Kingdee.BOS.Core;
using Kingdee.BOS.Guard.Core.Cycle;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Data.Reader
{
    /// <summary>
    /// 巡检周期数据访问类
    /// </summary>
    public class GuardCycleReader : AbstractDataCenterData
    {
        public GuardCycleReader(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// 读取巡检周期
        /// </summary>
        /// <returns></returns>
        public GuardExecuteCycle Reader()
        {
            // A cached cycle for this database skips the query. The writer clears this entry
            // whenever it saves the cycle or changes its status or execute time.
            object cacheResult = CacheUtil.GetCache(Context.DBId, "GuardCycleRegion", "GuardCycleKey");
            if (cacheResult != null)
            {
                return cacheResult as GuardExecuteCycle;
            }

            // Stays an empty cycle when the query returns no row, and that empty object is cached
            // just like a loaded one.
            GuardExecuteCycle guardExeCycle = new GuardExecuteCycle();

            string sql = @"SELECT T0.*, T1.FID AS FNOTIFYID, T1.FNOTIFIERID, T1.FNOTIFIERNAME 
                            FROM T_BAS_GUARDCYCLE T0 
                            INNER JOIN T_BAS_GUARDNOTIFIER T1 ON T0.FID = T1.FCYCLEID;";

            // The inner join drops a cycle that has no matching notifier row, so such a cycle
            // reads back as empty.
            using (var reader = DBUtils.ExecuteReader(Context, sql, new List<SqlParam>())) //获取周期任务
            {
                // Only the first joined row is mapped; any further cycle or notifier rows are
                // ignored.
                if (reader.Read())
                {
                    guardExeCycle = ReadGuardExecuteCycle(reader);
                }
            }

            // The five-minute expiry limits how long a change made without going through the
            // writer stays unseen, because only the writer clears this entry.
            CacheUtil.SetCache(Context.DBId, "GuardCycleRegion", "GuardCycleKey", guardExeCycle, new TimeSpan(0, 5, 0));

            return guardExeCycle;
        }

        /// <summary>
        /// 获取通知用户集合
        /// </summary>
        /// <returns></returns>
        public NotifyUserCollection GetNotifyUserCol()
        {
            // The cycle, possibly from cache, supplies the stored notifier names used to preselect
            // users below.
            GuardExecuteCycle gec = Reader();

            NotifyUserCollection userCol = new NotifyUserCollection();

            // The built-in administrator ID is seeded first, so that account counts as a system
            // administrator even without a role 6 mapping.
            List<long> sysAmdins = new List<long>();
            sysAmdins.Add(FormConst.AdministratorID);
            string sysSql = @"SELECT T1.FUSERID FROM T_SEC_USERROLEMAP T0 
INNER JOIN T_SEC_ROLEUSER T1 ON T0.FROLEID=T1.FROLEID
INNER JOIN T_SEC_USER T2 ON T2.FUSERID=T1.FUSERID
WHERE T0.FROLEID=6 AND T2.FFORBIDSTATUS='A'";

            using (var sysAdminReader = DBUtils.ExecuteReader(Context, sysSql))
            {
                while (sysAdminReader.Read())
                {
                    long userId = 0;
                    // A value that fails to parse leaves userId at 0, and 0 is still added to the
                    // list.
                    long.TryParse(DBReaderUtils.GetString(sysAdminReader, "FUSERID"), out userId);
                    sysAmdins.Add(userId);
                }

                // Removes duplicates, such as the built-in administrator also returned by the role
                // query, or a user mapped to role 6 through several rows.
                sysAmdins = sysAmdins.Distinct().ToList();
            }

            string sql = @"SELECT FUSERID,FNAME,FUSERACCOUNT FROM T_SEC_USER WHERE FUSERTYPE='1' AND FFORBIDSTATUS='A'";

            using (var reader = DBUtils.ExecuteReader(Context, sql, new List<SqlParam>()))
            {
                while (reader.Read())
                {
                    NotifyUser user = new NotifyUser();
                    // Unlike the administrator query above, a non-numeric FUSERID throws here
                    // instead of defaulting to 0.
                    user.UserId = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                    user.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    user.UserAccount = DBReaderUtils.GetString(reader, "FUSERACCOUNT");
                    // NotifierNames is one stored string, so this is a substring test: a user
                    // named A is selected when the stored text holds A, and also when it holds
                    // only a longer name such as AB.
                    user.IsSelected = gec.Notifier != null ? gec.Notifier.NotifierNames.Contains(user.UserName) : false;
                    user.IsSysAdmin = sysAmdins.Contains(user.UserId);

                    userCol.Add(user);
                }
            }

            return userCol;
        }

        /// <summary>
        /// 获取巡检结果集合
        /// </summary>
        /// <returns></returns>
        public List<GuardDetectResult> GetAllDetectResult()
        {
            List<GuardDetectResult> drList = new List<GuardDetectResult>();

            // Sorted by FDETECTTIME descending so the newest run comes first. Detail rows are not
            // loaded, so each DetectDetail stays an empty list.
            string sql = @"SELECT FID,FDETECTTIME,FDETECTTYPENAME,FEXECUTETYPE,FRESULT,FDETAILLOG,FWORKERID FROM T_BAS_GUARDDETECTRESULT ORDER BY FDETECTTIME DESC";

            using (var reader = DBUtils.ExecuteReader(Context, sql, new List<SqlParam>()))
            {
                while (reader.Read())
                {
                    GuardDetectResult dr = new GuardDetectResult();
                    dr.DetectDetail = new List<GuardDetectDetail>();
                    dr.Id = DBReaderUtils.GetString(reader, "FID");
                    // DateTime.Parse throws on an empty or unparseable time, unlike the MinValue
                    // fallback used for cycle dates.
                    dr.DetectTime = DateTime.Parse(DBReaderUtils.GetString(reader, "FDETECTTIME"));
                    dr.DetectTypeName = DBReaderUtils.GetString(reader, "FDETECTTYPENAME");
                    dr.ExecuteType = DBReaderUtils.GetString(reader, "FEXECUTETYPE");
                    dr.Result = DBReaderUtils.GetString(reader, "FRESULT");
                    dr.DetailLog = DBReaderUtils.GetString(reader, "FDETAILLOG");
                    dr.WorkId = DBReaderUtils.GetString(reader, "FWORKERID");

                    drList.Add(dr);
                }
            }

            return drList;
        }

        /// <summary>
        /// 把 数据适配reader 转换为巡检周期
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private GuardExecuteCycle ReadGuardExecuteCycle(IDataReader reader)
        {
            // Maps the current joined row. FUNIT holds the enum's numeric text written by
            // GuardCycleWriter, which Enum.Parse accepts: "1" becomes the member with value 1,
            // while empty or unknown text throws. The notifier's CycleId comes from the cycle's
            // FID, which the join makes equal to FCYCLEID.
            return new GuardExecuteCycle
            {
                Id = DBReaderUtils.GetString(reader, "FID"),
                Unit = (ExecuteIntervalUnit)Enum.Parse(typeof(ExecuteIntervalUnit), DBReaderUtils.GetString(reader, "FUNIT")),
                BeginTime = TryParseDateTime(DBReaderUtils.GetString(reader, "FBEGINTIME")),
                EndTime = TryParseDateTime(DBReaderUtils.GetString(reader, "FENDTIME")),
                ExecuteTime = TryParseDateTime(DBReaderUtils.GetString(reader, "FEXECUTETIME")),
                IsEndDate = DBReaderUtils.GetString(reader, "FISENDDATE").Equals("1"),
                WeekDays = DBReaderUtils.GetString(reader, "FWEEKDAYS"),
                MonthDays = DBReaderUtils.GetString(reader, "FMONTHDAYS"),
                Status = DBReaderUtils.GetString(reader, "FSTATUS"),
                IsEnable = DBReaderUtils.GetString(reader, "FISENABLE").Equals("1"),
                Description = DBReaderUtils.GetString(reader, "FDESCRIPTION"),
                Notifier = new GuardExecuteNotifier
                {
                    Id = DBReaderUtils.GetString(reader, "FNOTIFYID"),
                    CycleId = DBReaderUtils.GetString(reader, "FID"),
                    NotifierIds = DBReaderUtils.GetString(reader, "FNOTIFIERID"),
                    NotifierNames = DBReaderUtils.GetString(reader, "FNOTIFIERNAME")
                }
            };
        }

        /// <summary>
        /// 转换日期字符串为日期
        /// </summary>
        /// <param name="dateTimeString"></param>
        /// <returns></returns>
        private DateTime TryParseDateTime(string dateTimeString)
        {
            DateTime tempDateTime;
            // Null, empty or unparseable text gives DateTime.MinValue instead of throwing, so
            // MinValue marks a date that is not set.
            if (DateTime.TryParse(dateTimeString, out tempDateTime))
            {
                return tempDateTime;
            }

            return DateTime.MinValue;
        }

    }
}

/*
 * Saves the guard cycle, its notifier, detection results and the schedule status, and deletes old
 * detection history. AddOrUpdateGuardExeCyle updates when any cycle row exists; otherwise it
 * inserts a cycle and a notifier row linked by a generated ID. Each method that changes the cycle
 * table clears the cache entry that GuardCycleReader reads, so the next Reader call reloads from
 * the database. A detection result is written in one batch: a header row, then detail rows that
 * point to it. ClearHistroy removes result, detail and worker-result rows inside a time window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Guard.Core.Cycle;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Data.Writer
{
    /// <summary>
    /// Holds no state besides the context it passes to AbstractDataCenterData; every method runs
    /// its own statements against that context.
    /// </summary>
    public class GuardCycleWriter : AbstractDataCenterData
    {
        public GuardCycleWriter(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// 修改或保存周期设置
        /// </summary>
        /// <param name="guardExeCycle"></param>
        /// <returns></returns>
        public string AddOrUpdateGuardExeCyle(GuardExecuteCycle guardExeCycle)
        {
            // Any existing row chooses the update path. No ID is compared, so the Id of the passed
            // cycle is used on neither path.
            string sql = @"SELECT FID FROM T_BAS_GUARDCYCLE";

            bool result = false;
            using (var reader = DBUtils.ExecuteReader(this.Context, sql, CommandType.Text))
            {
                if (reader.Read())
                {
                    result = true;
                }
            }

            if (result)
            {
                // Overwrites the existing cycle and notifier rows in place instead of adding new
                // ones.
                UpdateGuardExeCycle(guardExeCycle);
            }
            else
            {
                AddGuardExeCycle(guardExeCycle);
            }

            // Cleared after either path so GuardCycleReader does not keep serving the cycle from
            // before the save for up to five minutes.
            CacheUtil.ClearCache(Context.DBId, "GuardCycleRegion", "GuardCycleKey");

            // Returns the text form of whether a row already existed: the update path gives the
            // text for true, an insert the text for false.
            return Kingdee.BOS.Util.ObjectUtils.GetString(result);
        }

        /// <summary>
        /// 修改更新巡检周期
        /// </summary>
        /// <param name="guardExeCycle"></param>
        private void UpdateGuardExeCycle(GuardExecuteCycle guardExeCycle)
        {
            // There is no WHERE clause, so every row in T_BAS_GUARDCYCLE receives these values;
            // this is how the cycle is targeted without its Id.
            string cycleSql = @"UPDATE T_BAS_GUARDCYCLE SET FUNIT=@FUNIT,FBEGINTIME=@FBEGINTIME,FENDTIME=@FENDTIME,FEXECUTETIME=@FEXECUTETIME,FISENDDATE=@FISENDDATE,FWEEKDAYS=@FWEEKDAYS,FMONTHDAYS=@FMONTHDAYS,FSTATUS=@FSTATUS,FISENABLE=@FISENABLE,FDESCRIPTION=@FDESCRIPTION";

            List<SqlParam> paramCycle = new List<SqlParam>();
            // The enum is stored as its numeric text: a Unit whose value is 2 becomes "2", which
            // the reader's Enum.Parse maps back to the same member.
            paramCycle.Add(new SqlParam("@FUNIT", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString((int)guardExeCycle.Unit)));
            paramCycle.Add(new SqlParam("@FBEGINTIME", KDDbType.DateTime, guardExeCycle.BeginTime));
            paramCycle.Add(new SqlParam("@FENDTIME", KDDbType.DateTime, guardExeCycle.EndTime));
            paramCycle.Add(new SqlParam("@FEXECUTETIME", KDDbType.DateTime, guardExeCycle.ExecuteTime));
            paramCycle.Add(new SqlParam("@FISENDDATE", KDDbType.String, guardExeCycle.IsEndDate ? "1" : "0"));
            paramCycle.Add(new SqlParam("@FWEEKDAYS", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.WeekDays)));
            paramCycle.Add(new SqlParam("@FMONTHDAYS", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.MonthDays)));
            // An empty or null Status is written as "0", so this column never gets empty text from
            // a save.
            paramCycle.Add(new SqlParam("@FSTATUS", KDDbType.String, string.IsNullOrEmpty(guardExeCycle.Status) ? "0" : guardExeCycle.Status));
            paramCycle.Add(new SqlParam("@FISENABLE", KDDbType.String, guardExeCycle.IsEnable ? "1" : "0"));
            paramCycle.Add(new SqlParam("@FDESCRIPTION", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.Description)));

            DBUtils.Execute(this.Context, cycleSql, paramCycle);

            // Also has no WHERE clause, so every notifier row receives the same IDs and names.
            string notifySql = @"UPDATE T_BAS_GUARDNOTIFIER SET FNOTIFIERID=@FNOTIFIERID,FNOTIFIERNAME=@FNOTIFIERNAME";

            List<SqlParam> paramNotify = new List<SqlParam>();
            // A missing Notifier is written as a single space in both columns.
            paramNotify.Add(new SqlParam("@FNOTIFIERID", KDDbType.String, guardExeCycle.Notifier == null ? " " : Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.Notifier.NotifierIds)));
            paramNotify.Add(new SqlParam("@FNOTIFIERNAME", KDDbType.String, guardExeCycle.Notifier == null ? " " : Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.Notifier.NotifierNames)));

            DBUtils.Execute(this.Context, notifySql, paramNotify);
        }

        /// <summary>
        /// 增加巡检周期
        /// </summary>
        /// <param name="guardExeCycle"></param>
        private void AddGuardExeCycle(GuardExecuteCycle guardExeCycle)
        {
            string cycleSql = @"INSERT INTO T_BAS_GUARDCYCLE(FID,FUNIT,FBEGINTIME,FENDTIME,FEXECUTETIME,FISENDDATE,FWEEKDAYS,FMONTHDAYS,FSTATUS,FISENABLE,FDESCRIPTION) VALUES (@FID,@FUNIT,@FBEGINTIME,@FENDTIME,@FEXECUTETIME,@FISENDDATE,@FWEEKDAYS,@FMONTHDAYS,@FSTATUS,@FISENABLE,@FDESCRIPTION)";

            // One DB service supplies both new IDs. Each GetSequenceString(1) call produces a
            // fresh sequence string, and the first item is taken.
            var iDbservice = ServiceFactory.GetDBService(this.Context);
            string cycleSequence = iDbservice.GetSequenceString(1).FirstOrDefault();

            List<SqlParam> paramCycle = new List<SqlParam>();
            paramCycle.Add(new SqlParam("@FID", KDDbType.String, cycleSequence));
            paramCycle.Add(new SqlParam("@FUNIT", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString((int)guardExeCycle.Unit)));
            paramCycle.Add(new SqlParam("@FBEGINTIME", KDDbType.DateTime, guardExeCycle.BeginTime));
            paramCycle.Add(new SqlParam("@FENDTIME", KDDbType.DateTime, guardExeCycle.EndTime));
            paramCycle.Add(new SqlParam("@FEXECUTETIME", KDDbType.DateTime, guardExeCycle.ExecuteTime));
            paramCycle.Add(new SqlParam("@FISENDDATE", KDDbType.String, guardExeCycle.IsEndDate ? "1" : "0"));
            paramCycle.Add(new SqlParam("@FWEEKDAYS", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.WeekDays)));
            paramCycle.Add(new SqlParam("@FMONTHDAYS", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.MonthDays)));
            paramCycle.Add(new SqlParam("@FSTATUS", KDDbType.String, string.IsNullOrEmpty(guardExeCycle.Status) ? "0" : guardExeCycle.Status));
            paramCycle.Add(new SqlParam("@FISENABLE", KDDbType.String, guardExeCycle.IsEnable ? "1" : "0"));
            paramCycle.Add(new SqlParam("@FDESCRIPTION", KDDbType.String, Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.Description)));

            DBUtils.Execute(this.Context, cycleSql, paramCycle);

            string notifySql = @"INSERT INTO T_BAS_GUARDNOTIFIER(FID,FCYCLEID,FNOTIFIERID,FNOTIFIERNAME) VALUES (@FID,@FCYCLEID,@FNOTIFIERID,@FNOTIFIERNAME)";

            string notifySequence = iDbservice.GetSequenceString(1).FirstOrDefault();

            List<SqlParam> paramNotify = new List<SqlParam>();
            paramNotify.Add(new SqlParam("@FID", KDDbType.String, notifySequence));
            // FCYCLEID reuses the cycle's generated ID, and GuardCycleReader's inner join on
            // FCYCLEID depends on it. Without this row the reader returns an empty cycle.
            paramNotify.Add(new SqlParam("@FCYCLEID", KDDbType.String, cycleSequence));
            paramNotify.Add(new SqlParam("@FNOTIFIERID", KDDbType.String, guardExeCycle.Notifier == null ? " " : Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.Notifier.NotifierIds)));
            paramNotify.Add(new SqlParam("@FNOTIFIERNAME", KDDbType.String, guardExeCycle.Notifier == null ? " " : Kingdee.BOS.Util.ObjectUtils.GetString(guardExeCycle.Notifier.NotifierNames)));

            DBUtils.Execute(this.Context, notifySql, paramNotify);

        }

        /// <summary>
        /// 改变巡检周期状态
        /// </summary>
        /// <param name="guardExeCycle"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool SetGuardCycleStatus(GuardExecuteCycle guardExeCycle, string status)
        {
            // Targets the cycle by Id, unlike the save path, so guardExeCycle must carry the ID
            // that was read from the database.
            string sql = @"UPDATE T_BAS_GUARDCYCLE SET FSTATUS = @FSTATUS WHERE FID=@FID ";
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@FSTATUS", KDDbType.String, status));
            param.Add(new SqlParam("@FID", KDDbType.String, guardExeCycle.Id));

            int effectedRows = DBUtils.Execute(this.Context, sql, param);

            // The cache is cleared even when no row matched.
            CacheUtil.ClearCache(Context.DBId, "GuardCycleRegion", "GuardCycleKey");

            // True only when exactly one row changed; an unknown Id gives false.
            return effectedRows == 1;
        }

        /// <summary>
        /// 修改执行时间
        /// </summary>
        /// <param name="guardExeCycle"></param>
        /// <param name="nextExecuteTime"></param>
        /// <returns></returns>
        public bool UpdateCycleExecuteTime(GuardExecuteCycle guardExeCycle, System.DateTime nextExecuteTime)
        {
            // Same pattern as SetGuardCycleStatus: it targets the row by Id, clears the cache
            // either way, and returns true only for exactly one updated row.
            string sql = @"UPDATE T_BAS_GUARDCYCLE SET FEXECUTETIME = @FEXECUTETIME WHERE FID=@FID ";
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@FEXECUTETIME", KDDbType.DateTime, nextExecuteTime));
            param.Add(new SqlParam("@FID", KDDbType.String, guardExeCycle.Id));

            int effectedRows = DBUtils.Execute(this.Context, sql, param);

            CacheUtil.ClearCache(Context.DBId, "GuardCycleRegion", "GuardCycleKey");

            return effectedRows == 1;
        }

        /// <summary>
        /// 添加巡检结果
        /// </summary>
        /// <param name="detectResult"></param>
        /// <returns></returns>
        public bool AddGuardDetectResult(GuardDetectResult detectResult)
        {
            bool result = false;

            // All statements go into one list so the header insert and every detail insert run
            // through a single ExecuteBatch call.
            List<SqlObject> sos = new List<SqlObject>();
            string resultSql = @"INSERT INTO T_BAS_GUARDDETECTRESULT(FID,FDETECTTIME,FDETECTTYPENAME,FEXECUTETYPE,FRESULT,FDETAILLOG,FWORKERID) VALUES (@FID,@FDETECTTIME,@FDETECTTYPENAME,@FEXECUTETYPE,@FRESULT,@FDETAILLOG,@FWORKERID)";

            var iDbservice = ServiceFactory.GetDBService(this.Context);
            // The row ID is generated here; detectResult.Id is not used. FRESULTID in each detail
            // row links back to this ID.
            string resultId = iDbservice.GetSequenceString(1).FirstOrDefault();
            List<SqlParam> paramResult = new List<SqlParam>();
            paramResult.Add(new SqlParam("@FID", KDDbType.String, resultId));
            paramResult.Add(new SqlParam("@FDETECTTIME", KDDbType.DateTime, detectResult.DetectTime));
            paramResult.Add(new SqlParam("@FDETECTTYPENAME", KDDbType.String, detectResult.DetectTypeName));
            paramResult.Add(new SqlParam("@FEXECUTETYPE", KDDbType.String, detectResult.ExecuteType));
            paramResult.Add(new SqlParam("@FRESULT", KDDbType.String, detectResult.Result));
            paramResult.Add(new SqlParam("@FDETAILLOG", KDDbType.String, detectResult.DetailLog));
            paramResult.Add(new SqlParam("@FWORKERID", KDDbType.String, detectResult.WorkId));

            SqlObject so = new SqlObject(resultSql, paramResult);
            sos.Add(so);

            // DetectDetail must not be null. An empty list writes only the header row.
            foreach (var d in detectResult.DetectDetail)
            {
                string detailSql = @"INSERT INTO T_BAS_GUARDDETECTDETAIL(FID,FRESULTID,FDETECTNAME,FDETECTNUMBER,FITEMID,FDETECTTYPENAME,FDETAILRESULT,FREPAIRSUGGEST,FREPAIRLINK,FDETECTDSC,FBEGINTIME,FENDTIME) VALUES (@FID,@FRESULTID,@FDETECTNAME,@FDETECTNUMBER,@FITEMID,@FDETECTTYPENAME,@FDETAILRESULT,@FREPAIRSUGGEST,@FREPAIRLINK,@FDETECTDSC,@FBEGINTIME,@FENDTIME)";

                // Each detail gets its own sequence ID, which means one service call per detail.
                string detailId = iDbservice.GetSequenceString(1).FirstOrDefault();
                List<SqlParam> paramDetail = new List<SqlParam>();
                paramDetail.Add(new SqlParam("@FID", KDDbType.String, detailId));
                paramDetail.Add(new SqlParam("@FRESULTID", KDDbType.String, resultId));
                paramDetail.Add(new SqlParam("@FDETECTNAME", KDDbType.String, d.DetectName));
                paramDetail.Add(new SqlParam("@FDETECTNUMBER", KDDbType.String, d.DetectNumber));
                paramDetail.Add(new SqlParam("@FITEMID", KDDbType.String, d.ItemId));
                paramDetail.Add(new SqlParam("@FDETECTTYPENAME", KDDbType.String, d.DetectTypeName));
                paramDetail.Add(new SqlParam("@FDETAILRESULT", KDDbType.String, d.DetailResult));
                paramDetail.Add(new SqlParam("@FREPAIRSUGGEST", KDDbType.String, d.RepairSuggest));
                paramDetail.Add(new SqlParam("@FREPAIRLINK", KDDbType.String, d.RepairLink));
                paramDetail.Add(new SqlParam("@FDETECTDSC", KDDbType.String, d.DetectDsc));
                paramDetail.Add(new SqlParam("@FBEGINTIME", KDDbType.DateTime, d.BeginTime));
                paramDetail.Add(new SqlParam("@FENDTIME", KDDbType.DateTime, d.EndTime));

                SqlObject soDetail = new SqlObject(detailSql, paramDetail);
                sos.Add(soDetail);
            }
            // Counts as success when the batch returns a count above zero; that count is not
            // checked against the number of statements.
            result = DBUtils.ExecuteBatch(Context, sos) > 0;

            return result;
        }

        /// <summary>
        /// 更改巡检周期任务状态
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateGuardScheduleStatus(string status)
        {
            // Affects every schedule row of type BAS_GUARDSCHEDULE and leaves the guard-cycle
            // cache as it is.
            string sql = @"UPDATE T_BAS_SCHEDULEINFO SET FSTATUS=@FSTATUS WHERE FSCHEDULETYPEID='BAS_GUARDSCHEDULE'; ";
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@FSTATUS", KDDbType.String, status));

            int effectedRows = DBUtils.Execute(this.Context, sql, param);

            // True only when exactly one schedule row matched; no match, or several rows updated,
            // gives false.
            return effectedRows == 1;
        }

        #region 清除历史数据
        /// <summary>
        /// A window where start is at or after end does nothing. Otherwise both bounds apply, and
        /// each bound is exclusive.
        /// </summary>
        public void ClearHistroy(DateTime startTime, DateTime endTime)
        {
            if (startTime >= endTime)
            {
                return;
            }

            // Passing true adds the lower bound. With start T1 and end T2, rows timed strictly
            // between them are deleted, and rows stamped exactly T1 or T2 remain.
            var sqlObject = BuildClearSqlObject(startTime, endTime, true);
            DBUtils.ExecuteBatch(Context, sqlObject);
        }

        /// <summary>
        /// Builds one DELETE per table, each with its own parameter list. When isStartTime is false
        /// (the default), only the upper bound applies and every row older than endTime is deleted.
        /// </summary>
        protected List<SqlObject> BuildClearSqlObject(DateTime startTime, DateTime endTime, bool isStartTime = false)
        {
            List<SqlObject> sqlObject = new List<SqlObject>();

            #region 巡检结果

            List<SqlParam> guardSql = new List<SqlParam>();

            // Result rows are filtered by their detection time.
            string guardCondition = @"DELETE FROM T_BAS_GUARDDETECTRESULT WHERE FDETECTTIME < @ENDTIME";
            guardSql.Add(new SqlParam("@ENDTIME", KDDbType.DateTime, endTime));

            if (isStartTime)
            {
                guardCondition += " AND FDETECTTIME > @STARTTIME";
                guardSql.Add(new SqlParam("@STARTTIME", KDDbType.DateTime, startTime));
            }

            sqlObject.Add(new SqlObject(guardCondition, guardSql));

            #endregion

            #region 巡检结果明细

            List<SqlParam> detectSql = new List<SqlParam>();

            // Detail rows are filtered by their own FBEGINTIME, not through their parent result
            // row, so which details are deleted depends only on their begin time.
            string detectCondition = @"DELETE FROM T_BAS_GUARDDETECTDETAIL WHERE FBEGINTIME < @ENDTIME";
            detectSql.Add(new SqlParam("@ENDTIME", KDDbType.DateTime, endTime));

            if (isStartTime)
            {
                detectCondition += " AND FBEGINTIME > @STARTTIME";
                detectSql.Add(new SqlParam("@STARTTIME", KDDbType.DateTime, startTime));
            }

            sqlObject.Add(new SqlObject(detectCondition, detectSql));

            #endregion

            #region 处置结果

            List<SqlParam> repairSql = new List<SqlParam>();

            // Worker-result rows are filtered by their creation time.
            string repairCondition = @"DELETE FROM T_BAS_GUARWORKERRESULT WHERE FCREATETIME < @ENDTIME";
            repairSql.Add(new SqlParam("@ENDTIME", KDDbType.DateTime, endTime));

            if (isStartTime)
            {
                repairCondition += " AND FCREATETIME > @STARTTIME";
                repairSql.Add(new SqlParam("@STARTTIME", KDDbType.DateTime, startTime));
            }

            sqlObject.Add(new SqlObject(repairCondition, repairSql));

            #endregion

            // Order is results, then details, then worker results; ClearHistroy runs them as one
            // batch.
            return sqlObject;
        }
        #endregion
    }
}

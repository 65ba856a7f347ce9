/*
 * Writes detection command rows and moves them through their run states for the reader to read
 * back. Write inserts a row with FRUNSTATUS '0'. SetRuning moves it to '1' only if it is still
 * '0', and SetRunFinished sets '2'. Delete removes rows by task id and Clear removes them by age.
 * Every statement runs through DBUtils on the Context held by the base class.
 */
using Kingdee.BOS.App.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Guard.Data.Writer
{
    /// <summary>
    /// 检测命令数据写入器类
    /// </summary>
    public class DetectionCDWriter : AbstractDataCenterData, IDetectionCDWriter
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        public DetectionCDWriter(Context ctx) : base(ctx) { }
        /// <summary>
        /// 写入检测命令数据
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="strDetectionCD">检测命令内容</param>
        /// <returns>新写入记录的ID</returns>
        public string Write(string taskId, string strDetectionCD)
        {
            // FCREATETIME is filled by the database's NOW(), not by this server's clock.
            string strSQL = @"INSERT INTO T_BAS_GUARDDETECTIONCOMMAND(FID ,FCONTENT,FTASKID,FRUNSTATUS,FCREATORID,FCREATETIME) VALUES (@FID,@FCONTENT,@FTASKID,@FRUNSTATUS,@FCREATORID,NOW())  ";
            var dbService = ServiceFactory.GetDBService(Context);
            // One new id is taken from the database sequence service for FID, and the same id is
            // returned so the caller can refer to the inserted row.
            var fid = dbService.GetSequenceString(1).FirstOrDefault();
            var fCreatorId = Context.UserId;
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FID", KDDbType.String, fid));
            sqlParameters.Add(new SqlParam("@FCONTENT", KDDbType.String, strDetectionCD));
            sqlParameters.Add(new SqlParam("@FTASKID", KDDbType.String, taskId));
            sqlParameters.Add(new SqlParam("@FRUNSTATUS", KDDbType.String, "0"));
            sqlParameters.Add(new SqlParam("@FCREATORID", KDDbType.Int64, fCreatorId));
            DBUtils.Execute(Context, strSQL, sqlParameters);
            return fid;

        }




        public bool SetRuning(string taskId)
        {
            // The FRUNSTATUS = '0' condition lets only one caller claim a waiting command: a
            // second call finds no '0' row, updates nothing and returns false.
            string strSQL = @"UPDATE T_BAS_GUARDDETECTIONCOMMAND SET FRUNSTATUS = '1' WHERE FTASKID = @FTASKID AND FRUNSTATUS = '0' ";
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FTASKID", KDDbType.String, taskId));

            int result = DBUtils.Execute(Context, strSQL, sqlParameters);

            // True only when exactly one row changed; zero rows (no command, or already claimed)
            // and more than one row with the same task id both give false.
            return result == 1;
        }


        public bool SetRunFinished(string taskId)
        {

            // There is no status condition here, so a row moves to '2' from '0' or '1' alike, and
            // the result is again true only when exactly one row changed.
            string strSQL = @"UPDATE T_BAS_GUARDDETECTIONCOMMAND SET FRUNSTATUS = '2' WHERE FTASKID = @FTASKID ";
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FTASKID", KDDbType.String, taskId));

            int result = DBUtils.Execute(Context, strSQL, sqlParameters);

            return result == 1;
        }
        public void Delete(string taskId)
        {
            string strSQL = @"DELETE FROM T_BAS_GUARDDETECTIONCOMMAND WHERE FTASKID = @FTASKID";
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FTASKID", KDDbType.String, taskId));
            DBUtils.Execute(Context, strSQL, sqlParameters);
        }
        public void Clear()
        {
            // Deletes the rows created more than 24 hours ago. For example, a run at 12:00 on day 3
            // deletes every row up to 12:00 on day 2, however long Clear has not run.
            DateTime dtEnd = DateTime.Now.AddDays(-1);


            // Rows newer than a day are kept.
            string strSQL = @"DELETE FROM T_BAS_GUARDDETECTIONCOMMAND WHERE FCREATETIME <= @FENDTIME";
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FENDTIME", KDDbType.DateTime, dtEnd));
            DBUtils.Execute(Context, strSQL, sqlParameters);

        }
    }


}

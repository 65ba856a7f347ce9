/*
 * Writes, deletes and purges worker result rows in T_BAS_GUARWORKERRESULT, the table
 * WorkerResultReader reads. Each Write call inserts a new row with a sequence id, the current user
 * and the database time, so repeated writes add rows and the reader picks the newest. Write<T>
 * serializes a typed result before delegating to Write. Delete removes every row for a worker, and
 * Clear removes rows created between two days and one day ago.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Guard.Data.Writer
{
    /// <summary>
    /// 任务运行结果写入类，可自行扩展实现IWorkerResultWriter
    /// </summary>
    public class WorkerResultWriter : AbstractDataCenterData, IWorkerResultWriter
    {
        public WorkerResultWriter(Context ctx)
            : base(ctx)
        {
        }
        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="workerId"></param>
        /// <param name="workerExecuteState"></param>
        /// <param name="strResultJson"></param>
        public void Write(string workerId, WorkerExecuteState workerExecuteState, string strResultJson)
        {


            // The creation time comes from the database's NOW(), and the reader orders rows by it.
            string strSql = @"INSERT INTO T_BAS_GUARWORKERRESULT(FID,FWORKERID,FRESULT,FISCOMPLETED,FISSUCCESSED,FMESSAGE,FCREATORID,FCREATETIME ) VALUES (@FID,@FWORKERID,@FRESULT,@FISCOMPLETED,@FISSUCCESSED,@FMESSAGE,@FCREATORID,NOW())  ";

            IDBService dBService = ServiceFactory.GetDBService(this.Context);
            long userId = this.Context.UserId;

            // Takes one new id from the database sequence.
            string id = dBService.GetSequenceString(1).FirstOrDefault();

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FID", KDDbType.String, id));
            sqlParams.Add(new SqlParam("@FWORKERID", KDDbType.String, workerId));
            sqlParams.Add(new SqlParam("@FRESULT", KDDbType.String, strResultJson));
            // Booleans are stored as "1" or "0" strings, which is what the reader compares
            // against.
            sqlParams.Add(new SqlParam("@FISCOMPLETED", KDDbType.String, (workerExecuteState.IsCompleted ? "1" : "0")));
            sqlParams.Add(new SqlParam("@FISSUCCESSED", KDDbType.String, (workerExecuteState.IsSuccessed ? "1" : "0")));
            // Keeps at most the first 500 characters of the message.
            sqlParams.Add(new SqlParam("@FMESSAGE", KDDbType.String, workerExecuteState.Message.SubStr(0, 500)));
            sqlParams.Add(new SqlParam("@FCREATORID", KDDbType.Int64, userId));

            DBUtils.Execute(this.Context, strSql, sqlParams);

        }

        public void Write<T>(string workerId, WorkerExecuteResultState<T> workerExecuteResultState) where T : class, new()
        {
            // A null state writes nothing.
            if (workerExecuteResultState == null)
            {
                return;
            }

            string strJson = string.Empty;
            // A null Result is stored as an empty string, which the reader treats as having no
            // result content.
            if (workerExecuteResultState.Result != null)
            {
                strJson = KDObjectConverter.SerializeObject(workerExecuteResultState.Result);
            }
            this.Write(workerId, workerExecuteResultState, strJson);
        }

        public void Delete(string workerId)
        {
            string sql = "DELETE FROM T_BAS_GUARWORKERRESULT WHERE FWORKERID = @FWORKERID";

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FWORKERID", KDDbType.String, workerId));

            DBUtils.Execute(this.Context, sql, sqlParams);
        }

        public void Clear()
        {
            // The window is relative to the current time. Run at noon, it deletes rows from noon
            // two days ago through noon yesterday, leaving older rows and rows from the last day
            // in place.
            DateTime sTime = System.DateTime.Now.AddDays(-2);
            DateTime eTime = System.DateTime.Now.AddDays(-1);
            if (sTime >=eTime)
            {
                return;
            }
            string sql = "DELETE FROM T_BAS_GUARWORKERRESULT WHERE FCREATETIME >= @FSTARTTIME AND FCREATETIME <= @FENDTIME";

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FSTARTTIME", KDDbType.DateTime, sTime));
            sqlParams.Add(new SqlParam("@FENDTIME", KDDbType.DateTime, eTime));

            DBUtils.Execute(this.Context, sql, sqlParams);
        }
    }
}

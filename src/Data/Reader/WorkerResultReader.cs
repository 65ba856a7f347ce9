/*
 * Reads worker results back from T_BAS_GUARWORKERRESULT for a worker id, using the Context given
 * to the constructor. Read returns only the state flags and message of the newest row for that
 * worker. ReadResult<T> also deserializes that row's FRESULT JSON into T. Both return null when
 * the worker has no row. WorkerResultWriter inserts these rows with the flags stored as "1" or
 * "0".
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Guard.Data.Reader
{
    /// <summary>
    /// 文件任务运行结果读取类
    /// </summary>
    public class WorkerResultReader : AbstractDataCenterData, IWorkerResultReader
    {
        public WorkerResultReader(Context ctx)
            : base(ctx)
        {
        }
        /// <summary>
        /// 读取结果
        /// </summary>
        /// <param name="workerId"></param>
        /// <returns></returns>
        public WorkerExecuteState Read(string workerId)
        {
            WorkerExecuteState workerExecuteState = null;

            // TOP 1 with FCREATETIME DESC picks the latest row when a worker has several results,
            // so the loop body runs at most once.
            string strSql = @"SELECT TOP 1 FID,FWORKERID,FCREATETIME,FISCOMPLETED,FISSUCCESSED,FMESSAGE 
            FROM T_BAS_GUARWORKERRESULT 
            WHERE FWORKERID = @FWORKERID 
            ORDER BY FCREATETIME DESC";

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FWORKERID", KDDbType.String, workerId));


            using (var reader = DBUtils.ExecuteReader(this.Context, strSql, sqlParams))
            {
                while (reader.Read())
                {
                    string taskId = DBReaderUtils.GetString(reader, "FWORKERID");
                    string isCompleted = DBReaderUtils.GetString(reader, "FISCOMPLETED");
                    string isSuccessed = DBReaderUtils.GetString(reader, "FISSUCCESSED");
                    string message = DBReaderUtils.GetString(reader, "FMESSAGE");

                    // Each flag is true only when the column is exactly "1"; any other value,
                    // including empty, gives false.
                    workerExecuteState = new WorkerExecuteState()
                    {
                        Handle = taskId,
                        IsCompleted = isCompleted == "1",
                        IsSuccessed = isSuccessed == "1",
                        Message = message
                    };
                }
                    
            }
            return workerExecuteState;
        }

        /// <summary>
        /// 读取内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="workerId"></param>
        /// <returns></returns>
        public WorkerExecuteResultState<T> ReadResult<T>(string workerId) where T : class, new()
        {
            WorkerExecuteResultState<T> workerExecuteResultState = null;

            
            string strSql = @"SELECT TOP 1 FID,FWORKERID,FRESULT,FCREATETIME,FISCOMPLETED,FISSUCCESSED,FMESSAGE 
            FROM T_BAS_GUARWORKERRESULT 
            WHERE FWORKERID = @FWORKERID 
            ORDER BY FCREATETIME DESC";

            string json = string.Empty;

            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FWORKERID", KDDbType.String, workerId));


            using (var reader = DBUtils.ExecuteReader(this.Context, strSql, sqlParams))
            {
                while (reader.Read())
                {
                    string taskId = DBReaderUtils.GetString(reader, "FWORKERID");
                    json = DBReaderUtils.GetString(reader, "FRESULT");//结果内容
                    string isCompleted = DBReaderUtils.GetString(reader, "FISCOMPLETED");
                    string isSuccessed = DBReaderUtils.GetString(reader, "FISSUCCESSED");
                    string message = DBReaderUtils.GetString(reader, "FMESSAGE");

                    workerExecuteResultState = new WorkerExecuteResultState<T>()
                    {
                        Handle = taskId,
                        IsCompleted = isCompleted == "1",
                        IsSuccessed = isSuccessed == "1",
                        Message = message
                    };
                }

            }

            // Deserialization is attempted only when a row was found and FRESULT is not empty;
            // otherwise Result keeps its default.
            if (workerExecuteResultState != null&& !StringUtils.IsEmpty(json))
            {
                try
                {
                    // If this throws, the error is logged and the state is still returned with
                    // Result unset, so callers should check Result as well as IsSuccessed.
                    workerExecuteResultState.Result = KDObjectConverter.DeserializeObject<T>(json);
                }
                catch(System.Exception ex)
                {
                    LogHelper.Error(ex, "the worker result deserialize is error.");
                    // The debug entry records the raw JSON and the target type name to help trace
                    // the mismatch.
                    LogHelper.Debug("the worker result deserialize is error.msg:{0},json:{1},type:{2}", ex.Message, json, typeof(T).FullName);
                }
                
            }
            return workerExecuteResultState;
        }
    }
}

/*
 * Reads detection command rows from T_BAS_GUARDDETECTIONCOMMAND, mapping FID, FCONTENT and FTASKID
 * onto a DetectionCDInfo. One method looks up a task's row in any state. Another returns it only
 * while its run status is still '0', the value the writer sets on insert and changes in SetRuning.
 * A third takes the newest row by creation time. Each query runs through DBUtils with the Context
 * held by the base class, and the data reader is disposed when its loop ends.
 */
using Kingdee.BOS.App.Guard.Data.Model;
using Kingdee.BOS.App.Data;
using System;
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.App.Guard.Data.Writer;
using System.Data;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Data.Reader
{
    /// <summary>
    /// 检测指令数据中心读取器类，负责从数据中心读取检测指令信息
    /// </summary>
    public class DetectionCDDataCenterReader : AbstractDataCenterData, IDetectionCDReader
    {
        /// <summary>
        /// 构造函数，根据上下文对象创建数据中心读取器实例
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        public DetectionCDDataCenterReader(Context ctx) : base(ctx) { }

        /// <summary>
        /// 根据任务ID读取检测指令信息
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <returns>检测指令信息</returns>
        public DetectionCDInfo Read(string taskId)
        {
            // The object exists before the query, so a task id with no row still returns a
            // non-null DetectionCDInfo whose fields are all null; if several rows share the task
            // id, the loop overwrites the fields and the last row read wins.
            var detectionCDInfo = new DetectionCDInfo();

            string strSQL = @"SELECT FID,FCONTENT,FTASKID FROM T_BAS_GUARDDETECTIONCOMMAND WHERE FTASKID = @FTASKID ";
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FTASKID", KDDbType.String, taskId));

            using (var reader = DBUtils.ExecuteReader(Context,strSQL, sqlParameters))
            {
                while (reader.Read())
                {
                    var fid = DBReaderUtils.GetString(reader, "FID");
                    var fContent = DBReaderUtils.GetString(reader, "FCONTENT");
                    var fTaskId = DBReaderUtils.GetString(reader, "FTASKID");
                    detectionCDInfo.Id = fid;
                    detectionCDInfo.DetectionCD = fContent;
                    detectionCDInfo.TaskId = fTaskId;
                }
            }
            return detectionCDInfo;
        }

        /// <summary>
        /// 根据任务ID读取准备就绪的检测指令信息
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <returns>检测指令信息</returns>
        public DetectionCDInfo ReadIsReady(string taskId)
        {
            // Unlike Read, this starts as null, so callers can tell "no waiting command" apart
            // from a found row; a row already at '1' or '2' is not returned.
            DetectionCDInfo detectionCDInfo = null;

            string strSQL = @"SELECT FID,FCONTENT,FTASKID FROM T_BAS_GUARDDETECTIONCOMMAND WHERE FTASKID = @FTASKID AND FRUNSTATUS = '0' ";
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FTASKID", KDDbType.String, taskId));

            using (var reader = DBUtils.ExecuteReader(Context, strSQL, sqlParameters))
            {
                while (reader.Read())
                {
                    detectionCDInfo = new DetectionCDInfo();
                    var fid = DBReaderUtils.GetString(reader, "FID");
                    var fContent = DBReaderUtils.GetString(reader, "FCONTENT");
                    var fTaskId = DBReaderUtils.GetString(reader, "FTASKID");
                    detectionCDInfo.Id = fid;
                    detectionCDInfo.DetectionCD = fContent;
                    detectionCDInfo.TaskId = fTaskId;
                }
            }
            return detectionCDInfo;
        }

        /// <summary>
        /// 获取最近的检测指令信息
        /// </summary>
        /// <returns>最近的检测指令信息</returns>
        public DetectionCDInfo ReadLast()
        {
            var detectionCDInfo = new DetectionCDInfo();

            // TOP 1 with FCREATETIME DESC yields at most one row, the most recently created; an
            // empty table gives an empty, non-null DetectionCDInfo.
            string strSQL = @"SELECT TOP 1 FID,FCONTENT,FTASKID FROM T_BAS_GUARDDETECTIONCOMMAND ORDER BY FCREATETIME DESC ";
            // The list stays empty because this query takes no parameters.
            var sqlParameters = new List<SqlParam>();


            using (var reader = DBUtils.ExecuteReader(Context, strSQL, sqlParameters))
            {
                while (reader.Read())
                {
                    var fid = DBReaderUtils.GetString(reader, "FID");
                    var fContent = DBReaderUtils.GetString(reader, "FCONTENT");
                    var fTaskId = DBReaderUtils.GetString(reader, "FTASKID");
                    detectionCDInfo.Id = fid;
                    detectionCDInfo.DetectionCD = fContent;
                    detectionCDInfo.TaskId = fTaskId;
                }
            }
            return detectionCDInfo;
        }
    }
}

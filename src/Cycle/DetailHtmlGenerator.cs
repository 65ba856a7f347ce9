/*
 * Turns a list of GuardDetectDetail into an HTML report. It reads a template, builds a JSON object
 * of columns and rows, and inserts it as "const guardData=..." just after a marker in the
 * template. The result is written to a timestamped file in a K3GuardHtmlReport folder, and the
 * method returns that file's relative URL. The folder and template paths are resolved on first use
 * and cached, and a template path given to the constructor takes the place of the default.
 */
using System;
using System.IO;

using System.Text;
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core.Cycle;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System.Reflection;

namespace Kingdee.BOS.App.Guard.Cycle
{

    /// <summary>
    /// 生成HTML报告
    /// </summary>
    public class DetailHtmlGenerator
    {
        /// <summary>
        /// Guard的检测日志、存储路径，正常情况是返回Guard/K3GuardHtmlReport/文件目录
        /// </summary>
        private string detectLogHtmlFolder = string.Empty;

        /// <summary>
        /// 正常情况下返回上层目录的， K3GuardHtmlReport/文件目录
        /// </summary>
        public string DetectLogHtmlFolder
        {
            get
            {
                // The first read resolves the path and caches it in the field. Because
                // GetCallingAssembly is used, the result depends on which assembly calls this
                // getter.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.detectLogHtmlFolder))
                {
                    Assembly assembly = Assembly.GetCallingAssembly();

                    // CodeBase is a URI, so it is converted to a local file path before its
                    // directory is taken.
                    string directoryFullName = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);

                    // The folder sits beside the assembly's directory, not inside it. If the
                    // assembly lives in a bin folder, the report folder is bin's sibling
                    // K3GuardHtmlReport.
                    var directoryInfo = Directory.GetParent(directoryFullName).FullName;

                    this.detectLogHtmlFolder = Path.Combine(directoryInfo, "K3GuardHtmlReport\\");
                }
                return this.detectLogHtmlFolder;
            }

        }

        /// <summary>
        /// 检测报告模板 
        /// </summary>
        private string template;
        private Context ctx;

        /// <summary>
        /// HTML模板文件路径
        /// </summary>
        private string templatePath;

        /// <summary>
        /// 模板路径名称
        /// </summary>
        public string TemplatePath
        {
            get
            {

                // Resolved the same way as the report folder, giving
                // App_Data\K3GuardReportTemplate.html beside the assembly's directory, unless the
                // constructor already supplied a path.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(templatePath))
                {
                    Assembly assembly = Assembly.GetCallingAssembly();
                    string directoryFullName = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
                    var currDir = Directory.GetParent(directoryFullName).FullName;
                    var directoryInfo = Path.Combine(currDir, "App_Data\\");


                    templatePath = Path.Combine(directoryInfo, "K3GuardReportTemplate.html");
                }
                return templatePath;
            }
        }

        /// <summary>
        /// 检测的日志明细
        /// </summary>
        public List<GuardDetectDetail> DetectDetail { get; set; }

        public DetailHtmlGenerator(Context ctx, List<GuardDetectDetail> detectDetail, string templatePathStr)
        {
            this.ctx = ctx;
            // An empty templatePathStr leaves the field unset, so TemplatePath falls back to the
            // default location.
            if (!StringUtils.IsEmpty(templatePathStr))
            {
                this.templatePath = templatePathStr;
            }

            DetectDetail = detectDetail;
        }

        /// <summary>
        /// html生成页面
        /// 缓存目录 K3GuardHtmlReport/2023-11-01_090800_001.html
        /// </summary>
        public string GenerateHtmlFile()
        {
            // If anything fails before the file name is built, fileName stays empty and the method
            // returns just "/K3GuardHtmlReport/".
            string fileName = string.Empty;
            try
            {

                Logger.Info("GUARD", "GenerateHtmlFile DetectLogHtmlFolder:" + DetectLogHtmlFolder);
                // The template is read before the folder is created, so a missing template stops
                // the method before anything is written.
                template = File.ReadAllText(TemplatePath);
                Directory.CreateDirectory(DetectLogHtmlFolder);
                // The name follows year-month-day_hourminutesecond_millisecond with the .html
                // extension, so reports made in different milliseconds get distinct files.
                fileName = DateTime.Now.ToString("yyyy-MM-dd_HHmmss_fff") + ".html";
                string htmlFileName = Path.Combine(DetectLogHtmlFolder, fileName);
                // The data is built with the context given to the constructor.
                var vGuardDetail = this.CreateCommonData(ctx).ToJSONString();
                string replaceData = string.Format(@"
 const guardData={0}; ", vGuardDetail);

                int indexPosition = template.IndexOf("//GuardReportDataInBegin");
                // The marker is 24 characters long, so adding 25 puts the data one character past
                // the marker's end, skipping the character that follows it. If the marker is
                // absent, IndexOf returns -1 and the data goes in at position 24.
                string strFileContent = template.Insert(indexPosition + 25, replaceData);
                File.WriteAllText(htmlFileName, strFileContent, Encoding.UTF8);
                //html保存到本地，并返回该文件的url地址供前端调用

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, and the URL is still returned. If the
                // failure came after the name was built, that URL may point to a file that was
                // never written.
                Kingdee.BOS.Log.Logger.Error("GUARD", string.Format("GenerateHtmlFile ERROR:{0}", ex.Message), ex);
            }
            return "/K3GuardHtmlReport/" + fileName;
        }

        public JSONObject CreateCommonData(Context ctx)
        {
            JSONObject resultObj = new JSONObject();
            DateTime endTime = DateTime.Now;
            // "dc" carries the data center name of the context.
            resultObj.Add("dc", ctx.DataCenterName);
            // The check time comes from the first detail's BeginTime. The span is the seconds from
            // then until now, so a start about 12.5 seconds earlier gives a value like "12.5s".
            // With no details, the current time and a fixed "1s" are used.
            if (DetectDetail.Count > 0)
            {
                resultObj.Add("chkTime", DetectDetail[0].BeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
                var secondSpt = endTime - DetectDetail[0].BeginTime;
                resultObj.Add("timeSpt", string.Format("{0}s", secondSpt.TotalSeconds));
            }
            else
            {
                resultObj.Add("chkTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                resultObj.Add("timeSpt", string.Format("1s"));
            }

            resultObj.Add("colsData", this.CreateColumnData());
            resultObj.Add("rowsData", this.CreateRowDatas());
            return resultObj;
        }

        /// <summary>
        /// Five column descriptors for the report table. Their colIndex values do not follow array
        /// order, for example "detLogs" is third in the array but has colIndex "4".
        /// </summary>
        public JSONArray CreateColumnData()
        {
            JSONArray resultObj = new JSONArray();
            resultObj.Add(this.CreateColumn("moItem", "0", "检测项"));
            resultObj.Add(this.CreateColumn("moRet", "1", "检测结果"));
            resultObj.Add(this.CreateColumn("detLogs", "4", "症状描述"));
            resultObj.Add(this.CreateColumn("reSug", "2", "修复建议"));
            resultObj.Add(this.CreateColumn("reLink", "3", "修复链接"));
            return resultObj;
        }

        private JSONObject CreateColumn(string key, string colIndex, string fieldName)
        {
            JSONObject resultObj = new JSONObject();
            resultObj.Add("key", key);
            resultObj.Add("colIndex", colIndex);
            resultObj.Add("fieldName", fieldName);
            return resultObj;
        }

        /// <summary>
        /// One row per detail, in list order. The row keys match the column keys from
        /// CreateColumnData, plus "result" and "categroy".
        /// </summary>
        public JSONArray CreateRowDatas()
        {
            JSONArray resultObj = new JSONArray();
            foreach (var detailItem in this.DetectDetail)
            {
                JSONObject tmpItem = new JSONObject();
                tmpItem.Add("result", GetResultCode(detailItem.DetailResult));
                tmpItem.Add("moItem", detailItem.DetectName);
                tmpItem.Add("moRet", GetResultDescription(detailItem.DetailResult));
                tmpItem.Add("detLogs", detailItem.DetectDsc);
                tmpItem.Add("reSug", GetRepairSuggestion(detailItem.RepairSuggest));
                tmpItem.Add("reLink", detailItem.RepairLink);
                tmpItem.Add("categroy", this.GetCategory(detailItem.DetectTypeName));

                resultObj.Add(tmpItem);
            }
            return resultObj;
        }

        /// <summary>
        /// 		-- 0 警告 ; 1 成功; -1失败	;
        /// </summary>
        /// <param name="detailResult"></param>
        /// <returns></returns>
        private int GetResultCode(string detailResult)
        {
            switch (detailResult)
            {
                case "1": //成功
                    return 0;
                case "-1":
                    return 1;
                default: //0 警告
                    return 2;
            }
        }
        /// <summary>
        /// Uses the same three-way split as GetResultCode, so any value other than "1" or "-1" is
        /// labelled as not passed.
        /// </summary>
        private string GetResultDescription(string detailResult)
        {
            switch (detailResult)
            {
                case "1": //成功
                    return "检测成功";
                case "-1": //失败
                    return "检测失败";
                default:
                    //0 警告
                    return "检测不通过";
            }
        }
        /// <summary>
        /// 0无需修复 1自动修复 2手工修复
        /// </summary>
        /// <param name="repairSuggest"></param>
        /// <returns></returns>
        private string GetRepairSuggestion(string repairSuggest)
        {
            switch (repairSuggest)
            {
                case "0": //无需修复
                    return "无需修复";
                case "1": //自动修复
                    return "自动修复";
                case "2":
                    return "手工修复";
            }
            return "";
        }
        /// <summary>
        /// Maps the detection type name to a tab key and tab name. ToLower leaves these Chinese
        /// names unchanged, and an unmatched name gives an empty tabkey and tabname.
        /// </summary>
        private JSONObject GetCategory(string detectTypeName)
        {
            JSONObject vectory = new JSONObject();
            switch (detectTypeName.ToLower())
            {
                case "全面检测":
                    vectory.Add("tabkey", "all");
                    vectory.Add("tabname", "全面检测");
                    break;
                case "环境检测":
                    vectory.Add("tabkey", "env");
                    vectory.Add("tabname", "环境检测");
                    break;
                case "安全检测":
                    vectory.Add("tabkey", "safe");
                    vectory.Add("tabname", "安全检测");
                    break;
                case "业务巡检":
                    vectory.Add("tabkey", "patrol");
                    vectory.Add("tabname", "业务巡检");
                    break;
                case "清理加速":
                    vectory.Add("tabkey", "clear");
                    vectory.Add("tabname", "清理加速");
                    break;
                default:
                    vectory.Add("tabkey", "");
                    vectory.Add("tabname", "");
                    break;
            }
            return vectory;
        }
    }

}

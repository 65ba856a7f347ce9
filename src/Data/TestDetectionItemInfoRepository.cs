/*
 * Supplies a fixed pair of test detection items. Both are built from one JSON template read from
 * an embedded resource, with id, number and name overwritten per item. Both point their detect and
 * repair types at the same test type. If the resource cannot be read, the template is an empty
 * JSONObject.
 */
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Kingdee.BOS.App.Guard.Data
{
    /// <summary>
    /// 检测项目提供者类
    /// </summary>
    public class TestDetectionItemInfoRepository : IDetectionItemInfoRepository
    {
        #region IDetectionTypeProvider

        /// <summary>
        /// 获取所有的检测项目
        /// </summary>
        /// <returns></returns>
        public List<DetectionItemInfo> GetAllItems()
        {
            // The key must match the manifest resource name, which is the assembly's namespace
            // path plus the file name.
            string strData = GetResoucre("Kingdee.BOS.App.Guard.Data.Model.DetectionInfoDemo.txt");
            JSONObject baseData = new JSONObject();
            if(!StringUtils.IsEmpty(strData))
            {
                baseData = JSONObject.Parse(strData);
            }
             
            List<DetectionItemInfo> datas = new List<DetectionItemInfo>();

            DetectionItemInfo info = new DetectionItemInfo()
            {
                Data = new JSONObject(),
                Id = "testItemdId",
                DetectTypeName = "Kingdee.BOS.Guard.Detection.TestDetectionItem,Kingdee.BOS.Guard.Detection",
                RepairTypeName = "Kingdee.BOS.Guard.Detection.TestDetectionItem,Kingdee.BOS.Guard.Detection",
                VersionId = "1.0",
                Name = "测试检测项目",
            };
            // Round-tripping through a string gives each item its own copy, so setting fields here
            // does not change baseData or the other item.
            var data = JSONObject.Parse(baseData.ToJSONString());
            data["id"] = info.Id;
            // number is filled with the display name, the same as name.
            data["number"] = info.Name;
            data["name"] = info.Name;
            info.Data = data;
            datas.Add(info);

            info = new DetectionItemInfo()
            {
                Data = new JSONObject(),
                Id = "testItemdId2",
                DetectTypeName = "Kingdee.BOS.Guard.Detection.TestDetectionItem,Kingdee.BOS.Guard.Detection",
                RepairTypeName = "Kingdee.BOS.Guard.Detection.TestDetectionItem,Kingdee.BOS.Guard.Detection",
                VersionId = "1.0",
                Name = "测试检测项目2",
            };
            data = JSONObject.Parse(baseData.ToJSONString());
            data["id"] = info.Id;
            data["number"] = info.Name;
            data["name"] = info.Name;
            info.Data = data;
            datas.Add(info);
            return datas;
        }
        /// <summary>
        /// 取得资源串
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <returns></returns>
        public string GetResoucre(string resourceKey)
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                // A missing resource makes GetManifestResourceStream return null, so the
                // StreamReader constructor throws. The catch below then returns an empty string.
                using (Stream stream = myAssembly.GetManifestResourceStream(resourceKey))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, at Info level.
                LogHelper.Info("get rersource is error.", e.Message);
                return string.Empty;
            }

        }
        #endregion

    }
}

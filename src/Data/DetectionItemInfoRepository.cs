/*
 * Builds the list of detection items. GetAllItems asks the check-item service, resolved through
 * the service provider, for the current check-item JSON and turns it into CheckItemInfo objects.
 * ConvertDetectionItemInfos then maps each of these to a DetectionItemInfo: it takes the detect
 * and repair type names and assembly names from components, and an analysis dictionary from the
 * item's data. Convert does a simpler mapping straight from a raw JSONArray of dictionaries, using
 * only the first component. GetDemoJson returns a sample payload with fields such as id, name,
 * checkItemVersionNo and componentInfos, and no state is kept between calls.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core.Api;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.JSON;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Guard.Utils;
using System.Linq;
using System.IO;

namespace Kingdee.BOS.App.Guard.Data
{
    /// <summary>
    /// 检测项目提供者类
    /// </summary>
    public class DetectionItemInfoRepository : IDetectionItemInfoRepository
    {
        #region IDetectionTypeProvider

        /// <summary>
        /// 获取所有的检测项目
        /// </summary>
        /// <returns></returns>
        public List<DetectionItemInfo> GetAllItems()
        {
            List<DetectionItemInfo> datas = new List<DetectionItemInfo>();

            // Resolves the service through the service provider and passes a new
            // GuardCheckItemService as the default instance.
            IGuardCheckItemService guardCheckItemService = ServiceProvider.Current.GetService<IGuardCheckItemService>(new GuardCheckItemService());

            //根据上下文获取检测项目检测列表
            Kingdee.BOS.Guard.Core.ResultInfo<string> res = guardCheckItemService.GetCurtCheckItemInfo(new Context());

            // Result is read before the success check, but on failure it is never used.
            string checkItemListJson = res.Result;//检测项目的Api列表

            // A failed service call yields an empty list rather than null, so callers can always
            // iterate the result.
            if (!res.IsSuccessed)
            {
                return datas;
            }
           
            //转换成检测项目的请求Api列表
            CheckItemConvertor convertor = new CheckItemConvertor();
            List<CheckItemInfo> convertCheckItemList = convertor.Convert(checkItemListJson);

            //转换为检测项目的对象
            List<DetectionItemInfo> convertDetectItemList = ConvertDetectionItemInfos(convertCheckItemList);


            // ConvertDetectionItemInfos returns a new list even for empty input, so an empty
            // conversion just leaves datas empty.
            if (!ListUtils.IsEmpty(convertDetectItemList))
            {
                datas.AddRange(convertDetectItemList);
            }
            return datas;
        }

        /// <summary>
        /// 检测项目信息转换为DetectionItemInfo
        /// </summary>
        /// <param name="checkItemInfos"></param>
        /// <returns></returns>
        public List<DetectionItemInfo> ConvertDetectionItemInfos(List<CheckItemInfo> checkItemInfos)
        {
            // Null or empty input gives an empty list.
            if (ListUtils.IsEmpty(checkItemInfos))
            {
                return new List<DetectionItemInfo>();
            }
            List<DetectionItemInfo> detectionItemInfos = new List<DetectionItemInfo>();
            foreach (var item in checkItemInfos)
            {
                string id = item.id;
                string name = item.name;
                string versionid = item.checkItemVersionNo;
                List<CheckComponentInfo> checkList = item.componentInfos;
                // Items without components are skipped, because the type names can only come from
                // components.
                if (ListUtils.IsEmpty(checkList))
                {
                    continue;
                }
                //检测类型
                string detecttypename = null, repairtypename = null;
                string detectAssembyleName = string.Empty, repairAssembyleName = string.Empty;
                // The first component with a non-empty detectTypeName supplies both the detect
                // type and its assembly. For example, with components A (detectTypeName "",
                // fileName "a.dll") and B (detectTypeName "X.Y,Z", fileName "b.dll"), the result
                // is detecttypename "X.Y,Z" and detectAssembyleName "b".
                var firstDetTypNameCK = checkList.FirstOrDefault(c => { return !StringUtils.IsEmpty(c.detectTypeName); });
                if (firstDetTypNameCK != null)
                {
                    detecttypename = firstDetTypNameCK.detectTypeName;
                    string fileName = firstDetTypNameCK.fileName;
                    // The assembly name is the file name without its extension, so "Foo.Bar.dll"
                    // becomes "Foo.Bar". It stays empty when the chosen component has no file
                    // name.
                    if (!string.IsNullOrEmpty(fileName))
                        detectAssembyleName = Path.GetFileNameWithoutExtension(fileName);
                }
                // The repair type is searched for independently, so it may come from a different
                // component than the detect type. It stays null when no component has one.
                var firstRepTypNameCK = checkList.FirstOrDefault(c => { return !StringUtils.IsEmpty(c.repairTypeName); });
                if (firstRepTypNameCK != null)
                {
                    repairtypename = firstRepTypNameCK.repairTypeName;
                    string fileName = firstRepTypNameCK.fileName;
                    if (!string.IsNullOrEmpty(fileName))
                        repairAssembyleName = Path.GetFileNameWithoutExtension(fileName);
                }

                // An id, a name and a detect type are required; the repair type is optional.
                if (StringUtils.IsEmpty(id)
                    || StringUtils.IsEmpty(name)
                    || StringUtils.IsEmpty(detecttypename)
                    )
                {
                    continue;
                }
                // Starts as an empty dictionary, so AnalysisList is never null even when there is
                // no analysis data.
                Dictionary<string, List<AnalysisItem>> analysisList = new Dictionary<string, List<AnalysisItem>>();
                if (item.DataSource != null)
                {
                    //获取智能分析服务
                    string paras = string.Empty;
                    // Reads intelligentAnalysisInfo as a string, with "" when the key is missing.
                    item.DataSource.TryGetValue("intelligentAnalysisInfo", "", out paras);
                    if (!string.IsNullOrEmpty(paras))
                        {
                            // The string is parsed as a JSON array, and GetAnalysisList handles
                            // each of its elements.
                            JSONArray jsonParas = JsonUtil.DeserializeObject<JSONArray>(paras);
                            analysisList = this.GetAnalysisList(jsonParas);
                    }
                }
                DetectionItemInfo detectionItemInfo = new DetectionItemInfo
                {
                    Id = id,
                    DetectTypeName = detecttypename,
                    RepairTypeName = repairtypename,
                    VersionId = versionid,
                    Name = name,
                    Data = item.DataSource,
                    AssembyleName = detectAssembyleName,//此属性用来获取检测方法，为了兼容
                    DetectAssembyleName = detectAssembyleName,
                    RepairAssembyleName = repairAssembyleName,
                    AnalysisList = analysisList,
                    DomainId = item.pDomain,//产品模块
                    SubSystemId = item.pSubSystem,//子系统
                    BusinessObjectId = item.pBusinessObject,//业务对象
                    CheckPoint = item.CheckPoint,
                    DatabaseType = item.DatabaseType
                };
                detectionItemInfos.Add(detectionItemInfo);
            }
            return detectionItemInfos;
        }

        /// <summary>
        /// 获取智能分析
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        private Dictionary<string, List<AnalysisItem>> GetAnalysisList(JSONArray paras)
        {
            // Results are keyed by errorId, and each key's list holds exactly one item. A later
            // element with the same errorId replaces the earlier one: two elements with errorId
            // "E1" leave only the second.
            Dictionary<string, List<AnalysisItem>> dataA = new Dictionary<string, List<AnalysisItem>>();
            for (int i = 0; i < paras.Count; i++)
            {
                var item = paras[i];
                try
                {
                    // Null elements are skipped.
                    if (item == null)
                        continue;
                    // Each element is converted to a string and parsed again as a JSONObject
                    // before its fields are read.
                    string strItem = ObjectUtils.GetString(paras[i]);
                    var dataItems = JsonUtil.DeserializeObject<JSONObject>(strItem);
                    if (dataItems != null)
                    {
                        // A missing key yields "", so an element without errorId is stored under
                        // the key "".
                        string id = string.Empty; dataItems.TryGetValue("errorId", "", out id);
                        string title = string.Empty; dataItems.TryGetValue("title", "", out title);
                        string message = string.Empty; dataItems.TryGetValue("errorMessgeDesc", "", out message);
                        var analysisItem = new List<AnalysisItem>();
                        analysisItem.Add(new AnalysisItem()
                        {
                            Id = id,
                            Title = title,
                            MessageDesc = message
                        });
                        if (dataA.ContainsKey(id))
                        {
                            dataA[id] = analysisItem;
                        }
                        else
                        {
                            dataA.Add(id, analysisItem);
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // A failure on one element is logged and the loop moves on, so one bad element
                    // does not discard the others.
                    LogHelper.Error(ex, "DetectionItemInfoRepository -> GetAnalysisList error." + item.ToString());                    
                }
            }
            return dataA;
        }

        /// <summary>
        /// 以前的检测项目
        /// </summary>
        /// <param name="jsArray"></param>
        /// <returns></returns>
        public List<DetectionItemInfo> Convert(JSONArray jsArray)
        {
            // Null input gives an empty list.
            if (jsArray == null)
            {
                return new List<DetectionItemInfo>();
            }
            List<DetectionItemInfo> detectionItemInfos = new List<DetectionItemInfo>();
            foreach (var item in jsArray)
            {
                // Elements that are not dictionaries, or that lack an "id" key, are skipped. This
                // key check is case-sensitive, while the reads below ignore case.
                Dictionary<string, object> dic = item as Dictionary<string, object>;


                if (dic != null && dic.ContainsKey("id"))
                {
                    string id = dic.GetValueIgnoreCaseKey<string>("id");
                    string name = dic.GetValueIgnoreCaseKey<string>("name");
                    string versionid = dic.GetValueIgnoreCaseKey<string>("versionid");

                    object[] components = null;
                    // An entry whose componentinfos is missing or is not an object[] is dropped,
                    // since nothing is added outside this branch.
                    if (dic.TryGetValueIgnoreCaseKey<object[]>("componentinfos", out components))
                    {
                        if (components == null || ListUtils.IsEmpty(components))
                        {
                            continue;
                        }

                        //检测类型
                        Dictionary<string, object> component = components.FirstOrDefault() as Dictionary<string, object>;
                        if (component == null)
                        {
                            continue;
                        }
                        string detecttypename = component.GetValueIgnoreCaseKey<string>("detecttypename"); ;
                        string repairtypename = component.GetValueIgnoreCaseKey<string>("repairtypename");



                        if (StringUtils.IsEmpty(id)
                            || StringUtils.IsEmpty(name)
                            || StringUtils.IsEmpty(detecttypename)
                            )
                        {
                            continue;
                        }

                        // The whole dictionary becomes Data. No assembly names or analysis list
                        // are set on this path.
                        JSONObject jsonObject = dic.ToJSONObject();
                        DetectionItemInfo detectionItemInfo = new DetectionItemInfo
                        {
                            Id = id,
                            DetectTypeName = detecttypename,
                            RepairTypeName = repairtypename,
                            VersionId = versionid,
                            Name = name,
                            Data = jsonObject
                        };
 
                        detectionItemInfos.Add(detectionItemInfo);
                    }




                }

            }
            return detectionItemInfos;
        }

        /// <summary>
        /// 取得演示报文
        /// </summary>
        /// <returns></returns>
        public string GetDemoJson()
        {
            // Single quotes let the JSON sit in a verbatim string without escaping. They are all
            // turned into double quotes on return, so any apostrophe inside a value would be
            // converted too.
            string demoJson = @"[{
    'id': '04fbec15b03c42b29f8fe77fefbcbef7',
    'number': '编码1',
    'name': '名称1',
    'status': '2',
    'checkDetail': '检测详情',
    'offLineCheck': '1',
    'infoSecurity': '1',
    'fullVersionUse': '0',
    'checkItemVersionNo': '20',
    'effectiveVersionId': '74a93992a90647609303bb74f6f5c0b5',
    'invalidVersionId': '02b5721abf4a49ffb79867dd9d447fd9',
    'usePublicCloud': '1',
    'checkPoint': '1',
    'symptomDesc': '描述',
    'isAutoFix': '0',
    'fixStep': '修复步骤',
    'schemeDetail': '方案详情',
    'serialNumber': 4,
    'checkCategoryId': 'b201a56a4d5d414e8c7ae9a2f8c7d90f',
    'checkCategoryDesc': 'b1c',
    'checkCategoryNumber': 'a1',
    'componentInfos': [{
        'id': '0086ec9aef5a40959602ee1ae8029c2e',
        'fileId': '682',
        'componentInfoId': 'd3dabc3e41684c2599c3f9b12df4b881',
        'fileName': '202209211046299184.png',
        'componentName': '2',
        'componentNumber': '2',
        'detectTypeName': '',
        'repairTypeName': ''
    }],
    'symptoms': [{
        'fileId': '700',
        'fileName': 'background.png',
        'downLoadUrl': '/api/file/download?id=700'
    },
    {
        'fileId': '696',
        'fileName': '2.png',
        'downLoadUrl': '/api/file/download?id=696'
    }]
}]";
            return demoJson.Replace("'", "\"");
        }
        #endregion

    }
}

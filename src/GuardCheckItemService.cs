/*
 * Keeps a local copy of check items and their component files in step with a remote cloud service.
 * GetToken sends a signed request for a token, and the other remote calls send that token as a
 * header. UpdateCheckItemInfo runs the whole update. It compares the stored total version with the
 * remote one, then fetches the paged item list and the version info. It writes both raw JSON texts
 * to a temp folder, downloads changed components there with an HMAC check, and only then copies
 * the temp folder over the live one. The read methods serve the saved files from the live folder,
 * whose root comes from configuration or is derived from App_Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Api;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Configuation.EncryptConfiguration;
using Kingdee.BOS.Guard.Core.Encrypt;
using System.Linq;
using System.Web;
using System.Diagnostics;
using Kingdee.BOS.App.Guard.CheckItemTest;

namespace Kingdee.BOS.App.Guard
{
    /// <summary>
    /// Holds no state between calls apart from fixed folder and file names, so every method
    /// rebuilds its paths from GetCheckItemUrl.
    /// </summary>
    public class GuardCheckItemService : IGuardCheckItemService
    {
        /// <summary>
        /// The two text files are written to the temp folder and copied into the live folder. The
        /// two folder names sit directly under the root from GetCheckItemUrl, and the DLLPath name
        /// is the component subfolder inside either of them.
        /// </summary>
        string _checkItemName = "CheckItem.txt";
        string _checkItemVerName = "CheckItemVerInfo.txt";
        string _checkItemPath = "CheckItemPath";
        string _TempcheckItemPath = "TempCheckItemPath";
        string _DLLPath = "DLLPath";
        protected string CheckItemPath { get; private set; }

        /// <summary>
        /// IsNeedLoadCheckItem sends this version as the versionNo when it asks for the remote
        /// total version.
        /// </summary>
        public string GetSiteVersion(Context ctx)
        {
            return ProductVersionUtils.GetProductVersion();
        }

        /// <summary>
        /// Returns the product instance id. When the product info is null or its id is blank,
        /// GetProuductInfoIdInfo turns the empty id into a fixed placeholder.
        /// </summary>
        public string GetProuductInfoId(Context ctx)
        {
            string proID = string.Empty;
            IProductInfoService productInfoService = ServiceProvider.Current.GetService<IProductInfoService>(new ProuductInfoService());
            var productInfo = productInfoService.GetProuductInfo(ctx);
            if (productInfo != null)
            {
                proID = productInfo.ProductInstanctId;
            }
            proID = GetProuductInfoIdInfo(proID);
            return proID;
        }

        /// <summary>
        /// First call of the remote sequence: it gets the token that every other remote call sends
        /// as a header. Success requires a body, Data and the expected service code.
        /// </summary>
        public ResultInfo<GuardianTokenResult> GetToken(Context ctx)
        {
            ResultInfo<GuardianTokenResult> result = new ResultInfo<GuardianTokenResult>() { IsSuccessed = false };
            IProductInfoService productInfoService = ServiceProvider.Current.GetService<IProductInfoService>(new ProuductInfoService());
            var productInfo = productInfoService.GetProuductInfo(ctx);
            // A blank instance id is replaced by the placeholder, so the signed proId matches the
            // proNo that the later calls send.
            string proId = GetProuductInfoIdInfo(productInfo.ProductInstanctId);

            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("proId", proId);
            // The current timestamp is part of the signed values, so the sign differs on every
            // call.
            paras.Add("currentTime", DateTimeFormatUtils.GetTimestamp(DateTime.Now).ToString());
            paras.Add("custName", productInfo.CustomerName);
            // 增加签名
            AddNewSign(ref paras);
            // The body is the serialized dictionary, sign included. No token header exists yet at
            // this point.
            string content = KDObjectConverter.SerializeObject(paras);
            ICloudServiceApiRequest cloudServiceApiRequest = ServiceProvider.Current.GetService<ICloudServiceApiRequest>(CloudServiceApiRequestFactory.Instance.Create());
            ResultInfo<Kingdee.BOS.Guard.Core.Api.ObjectApiResult> apiresultInfo = new ResultInfo<ObjectApiResult>();
            try
            {
                apiresultInfo = cloudServiceApiRequest.HttpPostResult("/Guardian/getToken", content);
                LogHelper.Debug("调用GetToken方法成功");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "GetGuardianToken异常.");
                result.IsSuccessed = false;
                result.Message = $"GetToken Fail:{ex.Message}";
                // A transport exception becomes a failed result that carries the exception
                // message.
                return result;
            }

            if (apiresultInfo.IsSuccessed)
            {
                if (apiresultInfo.Result == null)
                {
                    result.Message = "Result is null";
                    return result;
                }
                result.Message = apiresultInfo.Result.Message;
                // The service message is copied first, so a reply with no Data fails with that
                // message before the code is even checked.
                if (apiresultInfo.Result.Data == null) return result;
                // Only the string code 20000 counts as success; any other code fails even when
                // Data is present.
                if (!apiresultInfo.Result.Code.Equals("20000"))
                {
                    result.IsSuccessed = false;
                    return result;
                }
                // Data arrives untyped, so it is serialized back to JSON and deserialized into the
                // typed token result.
                var jsonStr = KDObjectConverter.SerializeObject(apiresultInfo.Result.Data);
                if (string.IsNullOrWhiteSpace(jsonStr)) return result;
                var datas = KDObjectConverter.DeserializeObject<GuardianTokenResult>(jsonStr);
                if (datas == null) return result;
                result.IsSuccessed = true;
                result.Result = datas;
                return result;
            }
            else
            {
                result.IsSuccessed = false;
                if (apiresultInfo.Result != null && !StringUtils.IsEmpty(apiresultInfo.Result.Message))
                {
                    result.Message = apiresultInfo.Result.Message;
                }
                else
                {
                    result.Message = string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Requires a non-blank token, which is sent as the guardianToken header on the request.
        /// </summary>
        public ResultInfo<List<BuildVersionResult>> GetBuildVersionList(Context ctx, string guardianToken)
        {
            ResultInfo<List<BuildVersionResult>> result = new ResultInfo<List<BuildVersionResult>>() { IsSuccessed = false };
            if (string.IsNullOrWhiteSpace(guardianToken))
            {
                result.Message = ResManager.LoadKDString("guardianToken不能为空", "00227127030045532", SubSystemType.BOS, new object[0]);
                return result;
            }
            Dictionary<string, string> headParas = new Dictionary<string, string>();
            headParas.Add("guardianToken", guardianToken);
            Dictionary<string, string> paras = new Dictionary<string, string>()
            {
                {"proId", "ss"}
            };
            string content = KDObjectConverter.SerializeObject(paras);
            ICloudServiceApiRequest cloudServiceApiRequest = ServiceProvider.Current.GetService<ICloudServiceApiRequest>(CloudServiceApiRequestFactory.Instance.Create());
            cloudServiceApiRequest.SetRequestHead(headParas);
            ResultInfo<ObjectApiResult> apiresultInfo = new ResultInfo<ObjectApiResult>();
            try
            {
                apiresultInfo = cloudServiceApiRequest.HttpPostResult("/Guardian/getK3VersionLst", content, headParas);
                LogHelper.Debug("调用GetBuildVersionList方法成功");
            }
            catch (Exception ex)
            {
                // The exception is only logged; the outcome is then judged from the unchanged
                // initial ResultInfo created above.
                LogHelper.Error(ex, "GetBuildVersionList异常.");
            }
            // A call that reached the service and got Data is a success. An answer without a body or
            // Data, or a failed call, reports failure with the service's message.
            if (apiresultInfo.IsSuccessed)
            {
                result.IsSuccessed = true;
                if (apiresultInfo.Result == null || apiresultInfo.Result.Data == null)
                {
                    result.IsSuccessed = false;
                    result.Message = apiresultInfo.Result == null ? "Result is null" : apiresultInfo.Result.Message;
                    return result;
                }
                var jsonStr = KDObjectConverter.SerializeObject(apiresultInfo.Result.Data);
                // An empty serialization returns with IsSuccessed already set to true and no
                // Result.
                if (string.IsNullOrWhiteSpace(jsonStr)) return result;
                var datas = KDObjectConverter.DeserializeObject<List<BuildVersionResult>>(jsonStr);
                result.Result = datas;
            }
            else
            {
                result.IsSuccessed = false;
                if (apiresultInfo.Result != null && !StringUtils.IsEmpty(apiresultInfo.Result.Message))
                {
                    result.Message = apiresultInfo.Result.Message;
                }
                else
                {
                    result.Message = string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches the remote version info for one product and build. On success, Message holds the
        /// raw Data JSON, which callers save as the version file.
        /// </summary>
        public ResultInfo<CheckItemVerInfo> GetCheckItemVerInfo(Context ctx, string guardianToken, string buildVersionNo, string productInstanctId)
        {
            ResultInfo<CheckItemVerInfo> result = new ResultInfo<CheckItemVerInfo>() { IsSuccessed = false };
            if (string.IsNullOrWhiteSpace(guardianToken))
            {
                result.Message = ResManager.LoadKDString("guardianToken不能为空", "00227127030045532", SubSystemType.BOS, new object[0]);
                return result;
            }
            Dictionary<string, string> headParas = new Dictionary<string, string>();
            headParas.Add("guardianToken", guardianToken);
            Dictionary<string, string> paras = new Dictionary<string, string>();
            // A blank product id becomes the placeholder, as in GetToken, so both calls name the
            // same product.
            productInstanctId = GetProuductInfoIdInfo(productInstanctId);
            paras.Add("proNo", productInstanctId);
            paras.Add("versionNo", buildVersionNo);
            string content = KDObjectConverter.SerializeObject(paras);
            ICloudServiceApiRequest cloudServiceApiRequest = ServiceProvider.Current.GetService<ICloudServiceApiRequest>(CloudServiceApiRequestFactory.Instance.Create());
            cloudServiceApiRequest.SetRequestHead(headParas);
            var apiresultInfo = new ResultInfo<ObjectApiResult>();
            // Collects the request body, the header keys (not the token value) and the reply, used
            // only by the error log in the catch block.
            StringBuilder sb = new StringBuilder();
            try
            {
                apiresultInfo = cloudServiceApiRequest.HttpPostResult("/Guardian/GetCheckItemVerInfo", content, headParas);
                sb.AppendLine("content:" + KDObjectConverter.SerializeObject(content));
                sb.AppendLine("headParas:" + KDObjectConverter.SerializeObject(headParas.Keys));
                sb.AppendLine("apiResult:" + KDObjectConverter.SerializeObject(apiresultInfo));
                LogHelper.Debug("调用GetItems方法成功");
                if (apiresultInfo.IsSuccessed)
                {
                    result.IsSuccessed = true;
                    if (apiresultInfo.Result == null)
                    {
                        result.IsSuccessed = false;
                        result.Message = "Result is Null";
                        return result;
                    }
                    if (apiresultInfo.Result.Data == null)
                    {
                        result.IsSuccessed = false;
                        result.Message = apiresultInfo.Result.Message;
                        return result;
                    }
                    var jsonStr = KDObjectConverter.SerializeObject(apiresultInfo.Result.Data);
                    // An empty serialization returns with IsSuccessed true and no Result.
                    if (string.IsNullOrWhiteSpace(jsonStr)) return result;
                    var datas = KDObjectConverter.DeserializeObject<CheckItemVerInfo>(jsonStr);
                    result.Result = datas;
                    // Message carries the raw JSON. UpdateCheckItemInfo writes it as
                    // CheckItemVerInfo.txt, and GetCurtCheckItemVerInfo and GetNeedUpdateCheckItem
                    // later read it back as CheckItemVerInfo.
                    result.Message = jsonStr;

                }
                else if (apiresultInfo.Result != null && !StringUtils.IsEmpty(apiresultInfo.Result.Message))
                {
                    result.Message = apiresultInfo.Result.Message;
                }
                else
                {
                    result.Message = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The log gets the trace collected so far, and the result is returned as it stood
                // when the exception was thrown.
                LogHelper.Info("GetCheckItemVerInfo error:", ObjectUtils.GetString(sb));
                LogHelper.Error(ex, "GetItems异常.");
            }
            return result;
        }

        /// <summary>
        /// Fetches every check item page by page and returns the typed list in Result. Message
        /// holds the combined raw JSON of all pages.
        /// </summary>
        public ResultInfo<List<CheckItemResult>> GetItems(Context ctx, string guardianToken, string buildVersionNo, string productInstanctId)
        {
            ResultInfo<List<CheckItemResult>> result = new ResultInfo<List<CheckItemResult>>() { IsSuccessed = false };
            if (string.IsNullOrWhiteSpace(guardianToken))
            {
                result.Message = "guardianToken不能为空";
                return result;
            }
            productInstanctId = GetProuductInfoIdInfo(productInstanctId);
            Dictionary<string, string> headParas = new Dictionary<string, string>();
            headParas.Add("guardianToken", guardianToken);
            // Values are typed as object, so page and pageSize serialize as JSON numbers rather
            // than strings.
            var paras = new Dictionary<string, object>();
            paras.Add("proNo", productInstanctId);
            paras.Add("versionNo", buildVersionNo);
            ICloudServiceApiRequest cloudServiceApiRequest = ServiceProvider.Current.GetService<ICloudServiceApiRequest>(CloudServiceApiRequestFactory.Instance.Create());
            cloudServiceApiRequest.SetRequestHead(headParas);
            ResultInfo<ObjectApiResult> apiresultInfo = new ResultInfo<ObjectApiResult>();
            try
            {
                List<CheckItemResult> datalist = new List<CheckItemResult>();
                List<object> datalists = new List<object>();
                int page = 1;
                //增加控制分页
                int pageSize = 30; //默认大小
                // GuardMaxLoadCount overrides the default page size of 30; a value that does not
                // parse or is not above 0 keeps 30. The same value is also the "full page" size
                // that the loop condition tests against.
                string countStr = ApiConfigurationUtils.GetConfigValue("GuardMaxLoadCount");
                if (!string.IsNullOrEmpty(countStr))
                {
                    int.TryParse(countStr, out pageSize);
                }
                pageSize = pageSize <= 0 ? 30 : pageSize;
                var maxCount = pageSize;
                // The loop stops at the first page shorter than pageSize. With pageSize 30 and 42
                // items, page 1 returns 30 and loops, and page 2 returns 12 and stops. With
                // exactly 60 items, a third, empty page is requested before the loop ends.
                while (maxCount == pageSize)
                {
                    // The same dictionary is reused; each pass overwrites page and pageSize before
                    // serializing.
                    paras["page"] = page;
                    paras["pageSize"] = pageSize;
                    string content = KDObjectConverter.SerializeObject(paras);
                    apiresultInfo = cloudServiceApiRequest.HttpPostResult("/Guardian/getItems", content, headParas);
                    LogHelper.Debug("调用GetItems方法成功");

                    if (apiresultInfo.IsSuccessed)
                    {
                        result.IsSuccessed = true;
                        if (apiresultInfo.Result == null)
                        {
                            result.Message = "Result is Null";
                            result.IsSuccessed = false;
                            return result;
                        }
                        if (apiresultInfo.Result.Data == null)
                        {
                            result.Message = apiresultInfo.Result.Message;
                            result.IsSuccessed = false;
                            return result;
                        }
                        var jsonStr = KDObjectConverter.SerializeObject(apiresultInfo.Result.Data);
                        if (string.IsNullOrWhiteSpace(jsonStr))
                            return result;
                        var datas = KDObjectConverter.DeserializeObject<List<CheckItemResult>>(jsonStr);
                        datalist.AddRange(datas);
                        // A second copy of the same page is deserialized as plain objects. That
                        // copy is what ends up in Message, so the saved text follows the service's
                        // JSON rather than the CheckItemResult shape.
                        var datass = KDObjectConverter.DeserializeObject<List<object>>(jsonStr);
                        datalists.AddRange(datass);
                        // The page length drives the loop condition above.
                        maxCount = datas.Count();
                        page++;
                    }
                    else
                    {
                        result.IsSuccessed = false;
                        if (apiresultInfo.Result != null && !StringUtils.IsEmpty(apiresultInfo.Result.Message))
                        {
                            result.Message = apiresultInfo.Result.Message;
                        }
                        else
                        {
                            result.Message = string.Empty;
                        }
                        // A failed page ends the whole fetch, and the earlier pages are discarded.
                        return result;
                    }
                }

                result.Result = datalist;
                // UpdateCheckItemInfo saves this text as CheckItem.txt, and GetCurtCheckItemInfo
                // later returns it unchanged.
                result.Message = KDObjectConverter.SerializeObject(datalists);
            }
            catch (Exception ex)
            {
                result.IsSuccessed = false;
                result.Message = "GetItems Error:" + ex.Message;
                LogHelper.Error(ex, "GetItems异常.");
            }
            return result;
        }

        /// <summary>
        /// Downloads one component file by id. Both the token and the id must be non-blank.
        /// </summary>
        public ResultInfo<ApiFileResult> GetDownLoadFile(Context ctx, string guardianToken, string fileId)
        {
            ResultInfo<ApiFileResult> result = new ResultInfo<ApiFileResult>() { IsSuccessed = false };
            if (string.IsNullOrWhiteSpace(guardianToken))
            {
                result.Message = ResManager.LoadKDString("guardianToken不能为空", "00227127030045532", SubSystemType.BOS, new object[0]);
                return result;
            }
            if (string.IsNullOrWhiteSpace(fileId))
            {
                result.Message = ResManager.LoadKDString("文件ID不能为空", "00227127030045535", SubSystemType.BOS, new object[0]);
                return result;
            }
            Dictionary<string, string> headParas = new Dictionary<string, string>();
            headParas.Add("guardianToken", guardianToken);
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras.Add("fileId", fileId);
            ICloudServiceApiRequest cloudServiceApiRequest = ServiceProvider.Current.GetService<ICloudServiceApiRequest>(CloudServiceApiRequestFactory.Instance.Create());
            cloudServiceApiRequest.SetRequestHead(headParas);
            ResultInfo<ApiFileResult> apiresultInfo = new ResultInfo<ApiFileResult>();
            try
            {
                // On success the service's file result, including its stream, is held in Result.
                apiresultInfo = cloudServiceApiRequest.HttpGetFile("/Guardian/download", paras);
                LogHelper.Debug("调用GetDownLoadFile方法成功");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "DownLoadFile异常.");
            }
            if (apiresultInfo.IsSuccessed)
            {
                // The whole remote result is handed back, so the caller gets the stream and owns
                // its disposal.
                result = apiresultInfo;
            }
            else
            {
                LogHelper.Debug($"调用GetDownLoadFile方法失败:{result.Message}");
                if (apiresultInfo.Result != null && !StringUtils.IsEmpty(apiresultInfo.Result.Message))
                {
                    result.Message = apiresultInfo.Result.Message;
                    LogHelper.Debug($"调用GetDownLoadFile方法失败:{apiresultInfo.Result.Message}");
                }
                else
                {
                    // With no service message, the outer result's message is used instead.
                    result.Message = apiresultInfo.Message;
                }

            }
            return result;
        }

        /// <summary>
        /// Runs a full update for the current product without caller-supplied values, getting the
        /// token, product id and build version itself.
        /// </summary>
        public ResultInfo InnerUpdateCheckItemInfo(Context ctx)
        {
            ResultInfo result = new ResultInfo();
            ResultInfo<GuardianTokenResult> tokenResultInfo = GetToken(ctx);
            if (!tokenResultInfo.IsSuccessed)
            {
                // Code 1 with the token call's message marks a token failure. The block after this
                // one can only be reached with a null Result.
                result.Code = 1;
                result.Message = tokenResultInfo.Message;
                return result;
            }
            if (!tokenResultInfo.IsSuccessed || tokenResultInfo.Result == null)
            {
                result.Message = tokenResultInfo.Message;
                return result;
            }
            IProductInfoService productInfoService = ServiceProvider.Current.GetService<IProductInfoService>(new ProuductInfoService());
            var productInfo = productInfoService.GetProuductInfo(ctx);
            // The build version passed on is the product info's VersionInfo. IsNeedLoadCheckItem
            // separately compares against the remote info for the site version.
            string productId = GetProuductInfoIdInfo(productInfo.ProductInstanctId);
            string buildVersion = productInfo.VersionInfo;
            result = UpdateCheckItemInfo(ctx, tokenResultInfo.Result.token, buildVersion, productId);
            return result;
        }

        /// <summary>
        /// Update order: make the folders, check whether the version changed, fetch items and
        /// version info, save both raw texts to temp, download the needed components to temp, then
        /// copy temp over live. Failures return early with a message and leave live untouched.
        /// </summary>
        public ResultInfo UpdateCheckItemInfo(Context ctx, string guardianToken, string buildVersionNo, string productInstanctId)
        {
            ResultInfo result = new ResultInfo();
            try
            {
                // Both folders are created on every call, so the later writes never meet a missing
                // directory.
                var checkItemUrl = GetCheckItemUrl();
                var _checkItemPath1 = Path.Combine(checkItemUrl, _checkItemPath);
                var _TempcheckItemPath1 = Path.Combine(checkItemUrl, _TempcheckItemPath);
                if (!Directory.Exists(_checkItemPath1))
                {
                    Directory.CreateDirectory(_checkItemPath1);
                }
                if (!Directory.Exists(_TempcheckItemPath1))
                {
                    Directory.CreateDirectory(_TempcheckItemPath1);
                }
                LogHelper.Info(true, "upgrad check item info.dirpath:{0},tempath:{1}", _checkItemPath1, _TempcheckItemPath1);
                // This version check runs before any item fetch. When nothing is newer, the call
                // reports success and changes nothing.
                bool isNeedloadCheckItem = this.IsNeedLoadCheckItem(ctx, guardianToken, productInstanctId);
                if (!isNeedloadCheckItem)
                {
                    result.IsSuccessed = true;
                    result.Message = "The Version Is UnNeed Update";
                    return result;
                }
                var checkItemResult = this.GetItems(ctx, guardianToken, buildVersionNo, productInstanctId);
                if (!checkItemResult.IsSuccessed)
                {
                    result.IsSuccessed = false;
                    // Code 1 marks an item fetch failure, the same code InnerUpdateCheckItemInfo
                    // uses for a token failure.
                    result.Code = 1;
                    result.Message = string.Format("Get GetItems Error:{0}", checkItemResult.Message);
                    return result;
                }
                // An empty item list is treated as a failure as well.
                if (!checkItemResult.IsSuccessed || checkItemResult.Result == null || checkItemResult.Result.Count <= 0)
                {
                    result.IsSuccessed = false;
                    result.Message = string.Format("Get GetItems Error:{0}", checkItemResult.Message);
                    return result;
                }
                var checkItemVerInfoResult = this.GetCheckItemVerInfo(ctx, guardianToken, buildVersionNo, productInstanctId);
                if (!checkItemVerInfoResult.IsSuccessed || checkItemVerInfoResult.Result == null)
                {
                    result.IsSuccessed = false;
                    result.Message = string.Format("Get GetCheckItemVerInfo Error:{0}", checkItemVerInfoResult.Message);
                    return result;
                }

                var checkItems = checkItemResult.Result;
                var checkItemVerInfos = checkItemVerInfoResult.Result.checkItemVerNos;
                // Both raw texts go to the temp folder only. The live version file changes only
                // when CopyFolder runs after every download has succeeded.
                var saveResult = this.SaveFiles(_TempcheckItemPath1, _checkItemName, checkItemResult.Message);
                if (!saveResult.IsSuccessed)
                {
                    result = saveResult;
                    return result;
                }
                saveResult = this.SaveFiles(_TempcheckItemPath1, _checkItemVerName, checkItemVerInfoResult.Message);
                if (!saveResult.IsSuccessed)
                {
                    result = saveResult;
                    return result;
                }
                // GetNeedUpdateCheckItem reads the version file from the live folder, not the one
                // just written to temp. The comparison is therefore against the versions already
                // installed.
                var needCheckItems = this.GetNeedUpdateCheckItem(checkItems, checkItemVerInfos);
                ResultInfo fileRes = this.DownLoadFile(ctx, guardianToken, needCheckItems, _TempcheckItemPath1);
                if (fileRes.IsSuccessed)
                {
                    // The copy overwrites files but deletes none, so the live DLL folder keeps the
                    // components of items that did not change.
                    this.CopyFolder(_TempcheckItemPath1, _checkItemPath1);
                }
                else
                {
                    result.IsSuccessed = false;
                    result.Message = fileRes.Message;
                    return result;
                }
                result.IsSuccessed = true;
            }
            catch (Exception ex)
            {
                // Helper exceptions end up here, including the ones rethrown by
                // GetNeedUpdateCheckItem, DeleteDirectory and CopyFolder.
                string msg = "UpdateCheckItemInfo faile eroroInfo:" + ex.Message;
                result.IsSuccessed = false;
                result.Message = msg;
                LogHelper.Error(ex, String.Format("{0}", msg));
            }
            return result;
        }

        /// <summary>
        /// Reads TotalVerNo from the live version file. A missing file gives "0.0" with success.
        /// </summary>
        public ResultInfo<string> GetCurtCheckItemVerInfo(Context ctx)
        {
            ResultInfo<string> result = new ResultInfo<string>();
            var checkItemUrl = GetCheckItemUrl();
            string c = "0.0";
            try
            {
                string verInfoPath = Path.Combine(checkItemUrl, this._checkItemPath, this._checkItemVerName);
                if (!File.Exists(verInfoPath))
                {
                    c = "0.0";
                }
                else
                {
                    // The file holds the raw JSON saved by UpdateCheckItemInfo, deserialized here
                    // into CheckItemVerInfo.
                    string content = File.ReadAllText(verInfoPath);
                    var cverInfo = KDObjectConverter.DeserializeObject<CheckItemVerInfo>(content);
                    if (cverInfo != null)
                    {
                        c = cverInfo.TotalVerNo;

                    }
                }
                result.IsSuccessed = true;
            }
            catch (Exception ex)
            {
                result.IsSuccessed = false;
                result.Message = ex.Message;
            }
            // Result is set even after an exception, so callers get "0.0" or the last value read
            // together with a failed flag.
            result.Result = c;
            return result;
        }

        /// <summary>
        /// Returns the raw saved item list text. A missing file still counts as success, with an
        /// empty string.
        /// </summary>
        public ResultInfo<string> GetCurtCheckItemInfo(Context ctx)
        {
            ResultInfo<string> result = new ResultInfo<string>();
            var checkItemUrl = GetCheckItemUrl();
            string c = "";
            try
            {
                string verInfoPath = Path.Combine(checkItemUrl, this._checkItemPath, this._checkItemName);
                if (!File.Exists(verInfoPath))
                {
                    c = "";
                }
                else
                {
                    result.IsSuccessed = true;
                    c = File.ReadAllText(verInfoPath);
                }
                if (LogHelper.IsDebug)
                {
                    LogHelper.Debug("get check item info.file:{0},content:{1}", verInfoPath, c);
                }
                result.IsSuccessed = true;
            }
            catch (Exception ex)
            {
                result.IsSuccessed = false;
                result.Message = ex.Message;
            }
            result.Result = c;
            return result;
        }

        /// <summary>
        /// Returns the live component folder path without checking that it exists.
        /// </summary>
        public ResultInfo<string> GetCheckItemPath(Context ctx)
        {
            ResultInfo<string> result = new ResultInfo<string>();
            var checkItemUrl = GetCheckItemUrl();
            var path = Path.Combine(checkItemUrl, this._checkItemPath, _DLLPath);
            result.IsSuccessed = true;
            result.Result = path;
            return result;
        }
        /// <summary>
        /// Reports failure through the result instead of throwing. The text is written as UTF-8
        /// bytes from GetBytes, which adds no byte order mark.
        /// </summary>
        ResultInfo SaveFiles(string dirPath, string fileName, string fileInfo)
        {

            ResultInfo result = new ResultInfo() { IsSuccessed = true };
            try
            {
                string fp = Path.Combine(dirPath, fileName);
                if (File.Exists(fp))
                {
                    // Any existing file is removed first, then recreated with the new content.
                    File.Delete(fp);
                }
                using (FileStream sw = new FileStream(fp, FileMode.Create))
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(fileInfo);
                    sw.Write(buffer, 0, buffer.Length);
                    sw.Flush();
                    sw.Close();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "SaveFiles Error:" + ex.Message);
                result.IsSuccessed = false;
                result.Message = "SaveFiles Error:" + ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Picks the new items whose versions differ from the installed version file. The third
        /// argument supplies the version entries, and the full items come from the first.
        /// </summary>
        List<CheckItemResult> GetNeedUpdateCheckItem(List<CheckItemResult> newCheckList, List<CheckItemResult> CheckVerList)
        {
            string checkItemUrl = GetCheckItemUrl();
            List<CheckItemResult> checkItemsList = new List<CheckItemResult>();
            List<CheckItemResult> checkItems = new List<CheckItemResult>();
            try
            {

                string verInfoPath = Path.Combine(checkItemUrl, this._checkItemPath, this._checkItemVerName);
                if (!File.Exists(verInfoPath))
                {
                    // With no live version file, nothing is installed yet, so every fetched item
                    // is returned.
                    return newCheckList;
                }

                string content = File.ReadAllText(verInfoPath);
                var cverInfo = KDObjectConverter.DeserializeObject<CheckItemVerInfo>(content);
                if (cverInfo != null)
                {
                    checkItems = cverInfo.checkItemVerNos;
                }
                // The loop walks the remote version entries. When a version file exists, an item
                // that has no version entry is never picked.
                foreach (var item in CheckVerList)
                {
                    var isCur = checkItems.FirstOrDefault(a => a.id == item.id);
                    if (isCur == null)
                    {
                        // An id missing from the installed versions counts as new. It is added
                        // only if the fetched item list also contains it.
                        var callBack = newCheckList.FirstOrDefault(a => a.id == item.id);
                        if (callBack != null)
                        {
                            checkItemsList.Add(callBack);
                        }
                        continue;
                    }
                    int oldVer = -1;
                    int newVer = 0;
                    // TryParse writes 0 when parsing fails, so the -1 and 0 defaults do not
                    // survive. Installed "3" against remote "5" is picked. An unparsable installed
                    // value against remote "0" gives 0 > 0, so it is not picked.
                    int.TryParse(isCur.checkItemVersionNo, out oldVer);
                    int.TryParse(item.checkItemVersionNo, out newVer);
                    if (newVer > oldVer)
                    {
                        var callBack = newCheckList.FirstOrDefault(a => a.id == item.id);
                        if (callBack != null)
                        {
                            checkItemsList.Add(callBack);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "GetNeedUpdateCheckItem Error:" + ex.Message);
                // The exception is rethrown and ends up in UpdateCheckItemInfo's catch block.
                throw ex;
            }
            return checkItemsList;
        }
        /// <summary>
        /// This downloads the components of the given items into DLLPath under dirPath. It fails on
        /// the first component that cannot be fetched, has an empty stream or a wrong sign.
        /// </summary>
        ResultInfo DownLoadFile(Context ctx, string guardianToken, List<CheckItemResult> checkItems, string dirPath)
        {
            // Every failure message starts with the failing file name. The method returns on the
            // first failure, so at most one entry is recorded.
            ResultInfo result = new ResultInfo();
            string errorInfo = string.Empty;
            // An existing DLL folder is emptied, so the temp folder holds only this run's
            // downloads when it is copied to live.
            var checkItemDLLPath = Path.Combine(dirPath, _DLLPath);
            if (!Directory.Exists(checkItemDLLPath))
            {
                Directory.CreateDirectory(checkItemDLLPath);
            }
            else
            {
                DeleteDirectory(checkItemDLLPath);
            }
            List<ComponentInfoResult> components = new List<ComponentInfoResult>();

            // Components shared by several items are downloaded once, compared by id ignoring
            // case, and the first occurrence supplies the file name and sign. For example, ids
            // "A1" and "a1" give one download.
            foreach (var item in checkItems)
            {
                var componentInfos = item.componentInfos;
                if (componentInfos != null)
                {
                    foreach (var component in componentInfos)
                    {
                        if (!components.Any(a => StringUtils.EqualsIgnoreCase(a.componentInfoId, component.componentInfoId)))
                        {
                            components.Add(component);
                        }
                    }
                }
            }
            foreach (var item in components)
            {
                var fileId = item.componentInfoId;
                var fileName = item.fileName;
                var fileSign = item.fileSign;
                try
                {
                    ResultInfo<ApiFileResult> fileInfo = this.GetDownLoadFile(ctx, guardianToken, fileId);
                    // The flag from GetDownLoadFile is replaced by the result of a plain test: a
                    // non-null Result counts as success.
                    if (!(fileInfo.IsSuccessed = (fileInfo.Result != null)))
                    {
                        result.IsSuccessed = false;
                        errorInfo += string.Format("Load fileName:{0} error:{1}", fileName, fileInfo.Message);
                        result.Message = errorInfo;
                        return result;
                    }
                    else
                    {
                        using (Stream fs = fileInfo.Result.FileStream)
                        {
                            if (fs.Length <= 0)
                            {
                                result.IsSuccessed = false;
                                errorInfo += string.Format("Load fileName:{0} error length is null :{1}", fileName, fileInfo.Message);
                                result.Message = errorInfo;
                                return result;
                            }
                            else
                            {
                                string f = Path.Combine(checkItemDLLPath, fileName);
                                // The whole stream is read into one buffer sized from Length, so
                                // the stream must report its length.
                                byte[] buffer = new byte[fs.Length];
                                fs.Read(buffer, 0, buffer.Length);
                                //文件流后面的位置需要归零，否则复制文件时复制为空文件；
                                fs.Seek(0, SeekOrigin.Begin);
                                // The HMAC key comes from the encrypted configuration. The
                                // computed sign is compared with the item's sign ignoring case, so
                                // upper or lower hex both match.
                                var secret = EncryptConfigurationUtils.GetValue("BAS_GUARDCLOUDSERVICESECRET");
                                string currentSign = KDHMACSHA256SignUtil.HMACSHA256Sign(buffer, secret);

                                // A file with a missing or mismatched signature is logged and fails
                                // the whole download, so the new versions are not recorded and the
                                // next update fetches it again.
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fileSign) || !StringUtils.EqualsIgnoreCase(fileSign, currentSign))
                                {
                                    LogHelper.Info(true, "gruad upgrad checkitem DownLoadFile {0} is failed.Stream is Tampered ", fileName);
                                    result.IsSuccessed = false;
                                    errorInfo += string.Format("Load fileName:{0} error:Stream is Tampered", fileName);
                                    result.Message = errorInfo;
                                    return result;
                                }
                                // The file is written only after its sign has matched.
                                using (FileStream sw = new FileStream(f, FileMode.OpenOrCreate, FileAccess.Write))
                                {
                                    sw.Write(buffer, 0, buffer.Length);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception on any component stops the run there, and the file is reported
                    // by name.
                    result.IsSuccessed = false;
                    errorInfo += string.Format("Load fileName:{0} error:{1}", fileName, ex.Message);
                    result.Message = errorInfo;
                    return result;
                }
            }
            // An empty component list also counts as success, with nothing written.
            result.IsSuccessed = true;
            return result;
        }

        /// <summary>
        /// Decides from the total version numbers whether an update is needed. A failed remote
        /// lookup counts as needing one.
        /// </summary>
        bool IsNeedLoadCheckItem(Context ctx, string tokenInfo, string productId)
        {
            var checkItemUrl = GetCheckItemUrl();
            string currentVer = "-1";
            string nextVer = "0";
            // With no local file, the current version is "0.0". That string does not parse as an
            // int, so the comparison below uses 0 for it.
            var curVer = this.GetCurtCheckItemVerInfo(ctx);
            if (curVer.IsSuccessed)
            {
                currentVer = curVer.Result;
            }
            string siteVersion = GetSiteVersion(ctx);
            var nextInfoVer = this.GetCheckItemVerInfo(ctx, tokenInfo, siteVersion, productId);
            if (nextInfoVer != null && nextInfoVer.IsSuccessed && nextInfoVer.Result != null)
            {
                nextVer = nextInfoVer.Result.TotalVerNo;
            }
            else
            {
                // If the remote version cannot be read, the method returns true, and the caller
                // goes on to fetch items.
                LogHelper.Info("IsNeedLoadCheckItem message:" + nextInfoVer.Message);
                return true;
            }
            int oldV = -1;
            int newV = 0;
            // Both sides fall to 0 when parsing fails. For example, local "0.0" against remote "5"
            // gives 0 >= 5 false, so an update is needed. Remote "0" gives 0 >= 0, so none is
            // needed.
            int.TryParse(currentVer, out oldV);
            int.TryParse(nextVer, out newV);
            LogHelper.Info(true, "upgrad check item info.currentVer:{0},nextVer:{1}", currentVer, nextVer);
            if (oldV >= newV)
            {
                string msg = string.Format("curVersion:{0} NetVersion:{1} UnNeed Load CheckItem", currentVer, nextVer);
                LogHelper.Debug(msg);
                return false;
            }
            return true;
        }
        /// <summary>
        /// A configured path wins. Without one, the App_Data path is lowercased and its website
        /// segment rewritten. For example, d:\x\WebSite\App_Data becomes d:\x\Guard\App_Data. A
        /// path without that segment stays as the lowercased App_Data path.
        /// </summary>
        string GetCheckItemUrl()
        {
            string checkItemUrl = ApiConfigurationUtils.GetCheckItemPath();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(checkItemUrl))
            {
                LogHelper.Debug("path:" + GetPhysicalPath("App_Data"));
                checkItemUrl = GetPhysicalPath("App_Data").ToLower().Replace("website\\app_data", "Guard\\App_Data");
            }
            return checkItemUrl;
        }
        /// <summary>
        /// Maps "~/App_Data" through the current HTTP context when one exists. Otherwise, or if
        /// mapping throws, it uses the application base directory. The folder is created if
        /// missing.
        /// </summary>
        string GetPhysicalPath(string directory)
        {
            string path = "";
            if (HttpContext.Current != null && HttpContext.Current.Server != null)
            {
                try
                {
                    var serverPath = "~" + GetServerPath(directory);
                    path = HttpContext.Current.Server.MapPath(serverPath);
                }
                catch
                {

                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);
                }
            }
            else
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);
            }
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Adds a leading slash, so "App_Data" becomes "/App_Data", ready for the "~" prefix.
        /// </summary>
        public static String GetServerPath(string directory)
        {
            return "/" + directory;
        }


        /// <summary>
        /// Removes every file and subfolder but keeps the folder itself. Failures are logged and
        /// rethrown.
        /// </summary>
        void DeleteDirectory(string path)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "DeleteDirectory", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Copies files and then subfolders recursively, overwriting same-named files. Errors are
        /// logged and rethrown, so the method returns 1 whenever it returns at all.
        /// </summary>
        int CopyFolder(string sourceFolder, string destFolder)
        {
            int result = -1;
            try
            {
                //如果目标路径不存在,则创建目标路径
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }
                //得到原文件根目录下的所有文件
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    File.Copy(file, dest, true);//复制文件  
                }
                //得到原文件根目录下的所有文件夹
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    CopyFolder(folder, dest);//构建目标路径,递归复制文件  
                }
                result = 1;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "CopyFolder", ex.Message);
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Joins key=value pairs in dictionary order with "&amp;" and adds their MD5 as "sign". For
        /// example, {a:1, b:2} signs "a=1&amp;b=2". An empty dictionary gets no sign.
        /// </summary>
        void AddSign(Dictionary<string, string> paras)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var para in paras)
            {
                sb.AppendFormat("{0}={1}", para.Key, para.Value);
                sb.Append("&");
            }
            string paraStr = string.Empty;
            if (sb.Length > 0)
            {
                paraStr = sb.ToString();
                paraStr = paraStr.Substring(0, paraStr.Length - 1);
            }
            if (!StringUtils.IsEmpty(paraStr))
            {
                paraStr = paraStr.ToMD5String();
                paras.Add("sign", paraStr);
            }
        }

        /// <summary>
        /// Sorts by key, joins only the values with "&amp;", and adds the SHA-256 hex as "sign". In
        /// GetToken the order is currentTime, custName, proId, so the signed text is
        /// "time&amp;literal&amp;proId". A fixed literal replaces the real customer name, which is
        /// still sent as is.
        /// </summary>
        void AddNewSign(ref Dictionary<string, string> paras)
        {
            StringBuilder sb = new StringBuilder();
            paras = paras.OrderBy(a => a.Key).ToDictionary(a => a.Key, a => a.Value);
            foreach (var para in paras)
            {
                if (para.Key == "custName")
                {
                    sb.Append("Kingdee");
                }
                else
                {
                    sb.Append(para.Value);
                }
                sb.Append("&");
            }
            string paraStr = string.Empty;
            if (sb.Length > 0)
            {
                paraStr = sb.ToString();
                // Dropping the last character removes the trailing "&" left by the loop.
                paraStr = paraStr.Substring(0, paraStr.Length - 1);
            }
            if (!StringUtils.IsEmpty(paraStr))
            {
                paraStr = KDSHA256.Sha256Hex(paraStr);
                paras.Add("sign", paraStr);
            }
        }
        /// <summary>
        /// Maps a null, empty or whitespace id to a fixed placeholder, so every remote call names
        /// some product.
        /// </summary>
        string GetProuductInfoIdInfo(string productId)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(productId))
            {
                productId = "demo";
            }
            return productId;
        }
    }
}

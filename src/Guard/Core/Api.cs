/*
 * Holds the cloud service API models and the HTTP client used to reach the service.
 * CloudServiceApiRequest prefixes each relative url with the configured base address and adds its
 * accumulated headers. Every response goes through GetResponse, which copies the HTTP status into
 * the ResultInfo. POST responses are parsed into an ObjectApiResult packet. File downloads are
 * buffered into memory, and a JSON reply is treated as an error packet. ApiConfigurationUtils
 * reads the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Guard.Core.Api
{
    /// <summary>
    /// 云服务接口返回的数据包：Code为"20000"表示成功
    /// </summary>
    public class ObjectApiResult
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }
    }

    /// <summary>
    /// 云服务下载文件结果，文件内容已全部读入内存
    /// </summary>
    public class ApiFileResult
    {
        /// <summary>
        /// HttpGetFile sets this to a MemoryStream that is rewound to the start.
        /// </summary>
        public Stream FileStream { get; set; }

        public string Message { get; set; }
    }

    public class GuardianTokenResult
    {
        public string token { get; set; }
    }

    public class BuildVersionResult
    {
        public string versionNo { get; set; }
    }

    public class CheckItemVerInfo
    {
        public string TotalVerNo { get; set; }

        public List<CheckItemResult> checkItemVerNos { get; set; }
    }

    public class CheckItemResult
    {
        public string id { get; set; }

        public string checkItemVersionNo { get; set; }

        public List<ComponentInfoResult> componentInfos { get; set; }
    }

    public class ComponentInfoResult
    {
        public string componentInfoId { get; set; }

        public string fileName { get; set; }

        public string fileSign { get; set; }
    }

    /// <summary>
    /// 检测项目（云服务下载的检测项目JSON）
    /// </summary>
    public class CheckItemInfo
    {
        public string id { get; set; }

        public string name { get; set; }

        public string checkItemVersionNo { get; set; }

        public List<CheckComponentInfo> componentInfos { get; set; }

        public string pDomain { get; set; }

        public string pSubSystem { get; set; }

        public string pBusinessObject { get; set; }

        public string CheckPoint { get; set; }

        public string DatabaseType { get; set; }

        public JSONObject DataSource { get; set; }
    }

    public class CheckComponentInfo
    {
        public string detectTypeName { get; set; }

        public string repairTypeName { get; set; }

        public string fileName { get; set; }
    }

    /// <summary>
    /// 云服务请求
    /// </summary>
    public interface ICloudServiceApiRequest
    {
        void SetRequestHead(Dictionary<string, string> heads);

        ResultInfo<ObjectApiResult> HttpPostResult(string url, string content);

        ResultInfo<ObjectApiResult> HttpPostResult(string url, string content, Dictionary<string, string> heads);

        ResultInfo<ApiFileResult> HttpGetFile(string url, Dictionary<string, string> paras);
    }

    public class CloudServiceApiRequestFactory
    {
        /// <summary>
        /// The factory is shared, but Create returns a new request object each time, so headers set
        /// on one object do not reach another.
        /// </summary>
        public static readonly CloudServiceApiRequestFactory Instance = new CloudServiceApiRequestFactory();

        public ICloudServiceApiRequest Create()
        {
            return new CloudServiceApiRequest();
        }
    }

    /// <summary>
    /// 云服务HTTP请求，服务地址取配置 GuardCloudServiceUrl
    /// </summary>
    public class CloudServiceApiRequest : ICloudServiceApiRequest
    {
        /// <summary>
        /// Headers accumulate across calls on the same object. A repeated key overwrites the old
        /// value, and nothing removes one.
        /// </summary>
        private readonly Dictionary<string, string> _heads = new Dictionary<string, string>();

        public void SetRequestHead(Dictionary<string, string> heads)
        {
            foreach (var head in heads)
            {
                _heads[head.Key] = head.Value;
            }
        }

        public ResultInfo<ObjectApiResult> HttpPostResult(string url, string content)
        {
            // Passing null keeps the headers already set on this object.
            return HttpPostResult(url, content, null);
        }

        public ResultInfo<ObjectApiResult> HttpPostResult(string url, string content, Dictionary<string, string> heads)
        {
            if (heads != null)
            {
                SetRequestHead(heads);
            }
            var request = CreateRequest(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=utf-8";
            // A null content sends an empty body.
            byte[] body = Encoding.UTF8.GetBytes(content ?? string.Empty);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            var result = new ResultInfo<ObjectApiResult>();
            // GetResponse fills Code, IsSuccessed and Message before the body is read. The body is
            // parsed for error statuses too, so a server error packet still lands in Result.
            using (var response = GetResponse(request, result))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                result.Result = KDObjectConverter.DeserializeObject<ObjectApiResult>(reader.ReadToEnd());
            }
            return result;
        }

        public ResultInfo<ApiFileResult> HttpGetFile(string url, Dictionary<string, string> paras)
        {
            // For example, {id: "a b", v: null} gives "?id=a%20b&v=". Null paras add no query, and
            // an empty dictionary adds a bare "?".
            string query = paras == null ? string.Empty
                : "?" + string.Join("&", paras.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            var request = CreateRequest(url + query);
            request.Method = "GET";
            var result = new ResultInfo<ApiFileResult>();
            using (var response = GetResponse(request, result))
            using (var stream = response.GetResponseStream())
            {
                // The body is copied to memory so the response can be disposed while the returned
                // stream stays readable.
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                buffer.Position = 0;
                // A JSON content type is treated as a failure even when the status is 200, and
                // Result is left null.
                if (response.ContentType != null && response.ContentType.StartsWith("application/json"))
                {
                    // 服务端以数据包返回错误
                    var apiResult = KDObjectConverter.DeserializeObject<ObjectApiResult>(Encoding.UTF8.GetString(buffer.ToArray()));
                    result.IsSuccessed = false;
                    result.Message = apiResult == null ? null : apiResult.Message;
                    return result;
                }
                // Any other content is returned as the file. IsSuccessed still comes from the
                // status, so a 404 page arrives as a buffer with IsSuccessed false.
                result.Result = new ApiFileResult() { FileStream = buffer };
            }
            return result;
        }

        private HttpWebRequest CreateRequest(string url)
        {
            string baseUrl = ApiConfigurationUtils.GetConfigValue("GuardCloudServiceUrl");
            // The base address is read from configuration on each request, and its trailing "/" is
            // trimmed, so url should begin with "/".
            var request = (HttpWebRequest)WebRequest.Create((baseUrl ?? string.Empty).TrimEnd('/') + url);
            foreach (var head in _heads)
            {
                request.Headers[head.Key] = head.Value;
            }
            return request;
        }

        /// <summary>
        /// HTTP error statuses arrive as a WebException carrying a response, and that response is
        /// used like a normal one. A WebException with no response, such as a connection failure,
        /// and any other exception propagate to the caller.
        /// </summary>
        private static HttpWebResponse GetResponse(HttpWebRequest request, ResultInfo result)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            result.Code = (int)response.StatusCode;
            // Only status 200 counts as success, so 201 or 204 do not.
            result.IsSuccessed = response.StatusCode == HttpStatusCode.OK;
            result.Message = response.StatusDescription;
            return response;
        }
    }

    /// <summary>
    /// 云服务相关配置
    /// </summary>
    public static class ApiConfigurationUtils
    {
        public static string GetConfigValue(string key)
        {
            return KDConfiguration.Current == null ? null : KDConfiguration.Current.GetAppSettingItemValue(key);
        }

        /// <summary>
        /// 检测项目存放目录（配置 GuardCheckItemPath，相对路径以程序目录为准），未配置时为空
        /// </summary>
        public static string GetCheckItemPath()
        {
            string path = GetConfigValue("GuardCheckItemPath");
            // A null or blank setting is returned as it is. Path.Combine keeps a rooted path
            // unchanged and puts a relative one, such as "CheckItems", under the program's base
            // directory.
            return string.IsNullOrWhiteSpace(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}

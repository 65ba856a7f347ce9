// Stand-in for the cloud check-item service ("Guardian"): a small HttpListener server that answers
// the calls GuardCheckItemService makes through ICloudServiceApiRequest. Everything it serves is
// read from the data folder on each request:
//   <dataFolder>/items.json             JSON array of check items, each with componentInfos
//                                       [{componentInfoId, fileName, detectTypeName, repairTypeName}]
//   <dataFolder>/CheckItemVerInfo.json  {TotalVerNo, checkItemVerNos:[{id, checkItemVersionNo}]}
//   <dataFolder>/files/<fileName>       the component DLLs; their fileSign (HMAC-SHA256 of the bytes
//                                       with the shared secret) is computed when getItems is served.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Guardian
{
    /// <summary>
    /// 云服务检测项接口的替身
    /// </summary>
    public class GuardianServer : IDisposable
    {
        private const string SuccessCode = "20000";
        private const string BadSign = "40001";
        private const string BadToken = "40101";
        private const string NotFound = "40400";
        private const string ServerError = "50000";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly byte[] _secretKey;
        private readonly HashSet<string> _tokens = new HashSet<string>(StringComparer.Ordinal);
        private readonly object _tokensLock = new object();
        private volatile bool _stopping;

        public GuardianServer(string prefix, string dataFolder, string secret)
        {
            this._dataFolder = Path.GetFullPath(dataFolder);
            this._secretKey = Encoding.UTF8.GetBytes(secret);
            this._listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            this._listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this._stopping = true;
            this._listener.Close();
        }

        /// <summary>
        /// 接收请求，每个请求交给线程池处理
        /// </summary>
        private void AcceptLoop()
        {
            while (!this._stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = this._listener.GetContext();
                }
                catch (Exception ex)
                {
                    if (this._stopping)
                    {
                        break;
                    }
                    Console.Error.WriteLine("Guardian: accept failed: " + ex.Message);
                    continue;
                }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        /// <summary>
        /// 处理一个请求，并把结果写到控制台
        /// </summary>
        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string call = request.Url.AbsolutePath.TrimEnd('/');
            string outcome;
            try
            {
                outcome = Route(context, call);
            }
            catch (Exception ex)
            {
                outcome = ServerError + " " + ex.Message;
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
            Console.Error.WriteLine("Guardian: {0} {1} -> {2}", request.HttpMethod, call, outcome);
        }

        /// <summary>
        /// 按接口名分发；返回应答的Code（下载时为HTTP状态），用于日志
        /// </summary>
        private string Route(HttpListenerContext context, string call)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string name = call.StartsWith("/Guardian/", StringComparison.OrdinalIgnoreCase) ? call.Substring("/Guardian/".Length) : null;
            bool isDownload = Is(name, "download");
            if (!(isDownload || Is(name, "getToken") || Is(name, "getK3VersionLst") || Is(name, "GetCheckItemVerInfo") || Is(name, "getItems")))
            {
                return WriteEnvelope(response, 404, NotFound, "no such call: " + call, null);
            }
            if (Is(name, "getToken"))
            {
                return GetToken(response, ReadBody(request));
            }

            // Every other call needs a token that getToken issued. A download answers errors with
            // an HTTP error status too, so that its body is never taken for the file.
            lock (this._tokensLock)
            {
                if (!this._tokens.Contains(request.Headers["guardianToken"]))
                {
                    return WriteEnvelope(response, isDownload ? 401 : 200, BadToken, "guardianToken is not valid", null);
                }
            }

            if (isDownload)
            {
                return Download(response, request.QueryString["fileId"]);
            }
            if (Is(name, "getK3VersionLst"))
            {
                return GetVersions(response);
            }
            if (Is(name, "GetCheckItemVerInfo"))
            {
                return GetCheckItemVerInfo(response);
            }
            return GetItems(response, ReadBody(request));
        }

        private static bool Is(string name, string call)
        {
            return string.Equals(name, call, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 取令牌。The client builds the sign in GuardCheckItemService.AddNewSign: the body's
        /// entries sorted by key (OrderBy, default comparer), only the values, custName's value
        /// replaced by "Kingdee", joined with '&amp;', then SHA-256 as hex. The same is rebuilt here
        /// from the body.
        /// </summary>
        private string GetToken(HttpListenerResponse response, JObject body)
        {
            var values = body.Properties()
                .Where(p => p.Name != "sign")
                .OrderBy(p => p.Name)
                .Select(p => p.Name == "custName" ? "Kingdee" : StringOf(p.Value));
            string expected = Sha256Hex(string.Join("&", values));
            if (!string.Equals(expected, StringOf(body["sign"]), StringComparison.OrdinalIgnoreCase))
            {
                return WriteEnvelope(response, 200, BadSign, "sign does not match", null);
            }

            string token = Guid.NewGuid().ToString("N");
            lock (this._tokensLock)
            {
                this._tokens.Add(token);
            }
            return WriteEnvelope(response, 200, SuccessCode, "ok", new JObject { ["token"] = token });
        }

        /// <summary>
        /// 版本列表：CheckItemVerInfo.json 的总版本号
        /// </summary>
        private string GetVersions(HttpListenerResponse response)
        {
            JObject version = new JObject { ["versionNo"] = ReadJson("CheckItemVerInfo.json")["TotalVerNo"] };
            return WriteEnvelope(response, 200, SuccessCode, "ok", new JArray(version));
        }

        private string GetCheckItemVerInfo(HttpListenerResponse response)
        {
            return WriteEnvelope(response, 200, SuccessCode, "ok", ReadJson("CheckItemVerInfo.json"));
        }

        /// <summary>
        /// 分页取检测项。Pages start at 1 (the client's first request is page 1). The client keeps
        /// asking while a page comes back full, so a page past the end is answered with an empty
        /// array, never null.
        /// </summary>
        private string GetItems(HttpListenerResponse response, JObject body)
        {
            int page = (int)body["page"];
            int pageSize = (int)body["pageSize"];
            JArray pageItems = new JArray();
            foreach (JToken item in ReadJson("items.json").Skip((page - 1) * pageSize).Take(pageSize))
            {
                JToken copy = item.DeepClone();
                foreach (JToken component in copy["componentInfos"])
                {
                    component["fileSign"] = HmacHex(File.ReadAllBytes(ComponentFilePath(StringOf(component["fileName"]))));
                }
                pageItems.Add(copy);
            }
            return WriteEnvelope(response, 200, SuccessCode, "ok", pageItems);
        }

        /// <summary>
        /// 下载组件文件
        /// </summary>
        private string Download(HttpListenerResponse response, string fileId)
        {
            JToken component = ReadJson("items.json")
                .SelectMany(item => item["componentInfos"])
                .FirstOrDefault(c => string.Equals(StringOf(c["componentInfoId"]), fileId, StringComparison.OrdinalIgnoreCase));
            if (component == null)
            {
                return WriteEnvelope(response, 404, NotFound, "no component " + fileId, null);
            }
            string fileName = StringOf(component["fileName"]);
            byte[] bytes = File.ReadAllBytes(ComponentFilePath(fileName));
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return "200 (" + bytes.Length + " bytes)";
        }

        private string ComponentFilePath(string fileName)
        {
            return Path.Combine(this._dataFolder, "files", fileName);
        }

        private JToken ReadJson(string fileName)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(this._dataFolder, fileName), Encoding.UTF8));
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static string StringOf(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        private static string Sha256Hex(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        private string HmacHex(byte[] data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(this._secretKey))
            {
                return Hex(hmac.ComputeHash(data));
            }
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// 写应答包 {Code, Message, Data}；返回写入的Code，用于日志
        /// </summary>
        private static string WriteEnvelope(HttpListenerResponse response, int status, string code, string message, JToken data)
        {
            JObject envelope = new JObject { ["Code"] = code, ["Message"] = message, ["Data"] = data ?? JValue.CreateNull() };
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return status == 200 ? code : status + " " + code;
        }
    }
}

// Stand-in for the cloud check-item service ("Guardian"): a small HttpListener server, on a
// localhost prefix, that answers the calls GuardCheckItemService makes through
// ICloudServiceApiRequest. Everything it serves is read from the data folder on each request:
//   <dataFolder>/items.json             JSON array of check items, each with componentInfos
//                                       [{componentInfoId, fileName, detectTypeName, repairTypeName}]
//   <dataFolder>/CheckItemVerInfo.json  {TotalVerNo, checkItemVerNos:[{id, checkItemVersionNo}]}
//   <dataFolder>/versions.json          optional: the getK3VersionLst answer (else built from the above)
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
    public class GuardianServer : IDisposable
    {
        public const string SuccessCode = "20000";
        const string BadRequest = "40000";
        const string BadSign = "40001";
        const string NoToken = "40100";
        const string BadToken = "40101";
        const string NotFound = "40400";
        const string ServerError = "50000";

        readonly HttpListener _listener = new HttpListener();
        readonly string _dataFolder;
        readonly byte[] _secretKey;
        readonly HashSet<string> _tokens = new HashSet<string>(StringComparer.Ordinal);
        readonly object _tokensLock = new object();
        Thread _acceptThread;
        volatile bool _stopping;

        public string Prefix { get; }

        public GuardianServer(string prefix, string dataFolder, string secret)
        {
            if (string.IsNullOrWhiteSpace(prefix)) throw new ArgumentException("prefix is required", nameof(prefix));
            if (!prefix.EndsWith("/")) prefix += "/";
            if (!new Uri(prefix).IsLoopback) throw new ArgumentException("the prefix must be a localhost address: " + prefix, nameof(prefix));
            if (string.IsNullOrWhiteSpace(dataFolder)) throw new ArgumentException("dataFolder is required", nameof(dataFolder));
            Prefix = prefix;
            _dataFolder = Path.GetFullPath(dataFolder);
            _secretKey = Encoding.UTF8.GetBytes(secret ?? string.Empty);
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "Guardian accept" };
            _acceptThread.Start();
        }

        public void Dispose()
        {
            if (_stopping) return;
            _stopping = true;
            try { _listener.Stop(); } catch (ObjectDisposedException) { }
            try { _listener.Close(); } catch (ObjectDisposedException) { }
            _acceptThread?.Join(2000);
        }

        void AcceptLoop()
        {
            while (!_stopping)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) when (_stopping) { break; }
                catch (HttpListenerException ex) { Console.Error.WriteLine("Guardian: accept failed: " + ex.Message); continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string call = request.Url.AbsolutePath.Length > 1 ? request.Url.AbsolutePath.TrimEnd('/') : request.Url.AbsolutePath;
            string outcome;
            try
            {
                outcome = Route(context, call);
            }
            catch (ObjectDisposedException)
            {
                // The listener itself already answered (e.g. Mono's 411 for a POST without a length).
                outcome = "answered by the listener";
            }
            catch (Exception ex)
            {
                outcome = ServerError;
                Console.Error.WriteLine("Guardian: " + call + " failed: " + ex);
                TryWriteEnvelope(context.Response, 500, ServerError, "server error: " + ex.Message, null);
            }
            Console.Error.WriteLine("Guardian: {0} {1} -> {2}", request.HttpMethod, call, outcome);
        }

        // Returns the Code (or HTTP status for downloads) that was answered, for the log line.
        string Route(HttpListenerContext context, string call)
        {
            var request = context.Request;
            var response = context.Response;
            string name = call.StartsWith("/Guardian/", StringComparison.OrdinalIgnoreCase) ? call.Substring("/Guardian/".Length) : null;
            bool isDownload = Is(name, "download");
            string method = isDownload ? "GET" : "POST";
            if (name == null || !(isDownload || Is(name, "getToken") || Is(name, "getK3VersionLst") || Is(name, "GetCheckItemVerInfo") || Is(name, "getItems")))
                return WriteEnvelope(response, 404, NotFound, "no such call: " + call, null);
            if (!string.Equals(request.HttpMethod, method, StringComparison.OrdinalIgnoreCase))
                return WriteEnvelope(response, 405, BadRequest, call + " takes " + method, null);

            if (Is(name, "getToken"))
                return GetToken(response, ReadBody(request));

            // Every other call needs a token that getToken issued. A download answers errors with
            // an HTTP error status too, so that its body is never taken for the file.
            string token = request.Headers["guardianToken"];
            int errorStatus = isDownload ? 401 : 200;
            if (string.IsNullOrWhiteSpace(token))
                return WriteEnvelope(response, errorStatus, NoToken, "header guardianToken is missing", null);
            lock (_tokensLock)
            {
                if (!_tokens.Contains(token))
                    return WriteEnvelope(response, errorStatus, BadToken, "guardianToken is not valid", null);
            }

            if (isDownload) return Download(response, request.QueryString["fileId"]);
            if (Is(name, "getK3VersionLst")) return GetVersions(response);
            if (Is(name, "GetCheckItemVerInfo")) return GetCheckItemVerInfo(response);
            return GetItems(response, ReadBody(request));
        }

        static bool Is(string name, string call) => string.Equals(name, call, StringComparison.OrdinalIgnoreCase);

        // The client builds the sign in GuardCheckItemService.AddNewSign: the body's entries sorted
        // by key (OrderBy, default comparer), only the values, custName's value replaced by
        // "Kingdee", joined with '&', then SHA-256 as hex. The same is rebuilt here from the body.
        string GetToken(HttpListenerResponse response, JObject body)
        {
            if (body == null)
                return WriteEnvelope(response, 200, BadRequest, "the body must be a JSON object", null);
            string sign = StringOf(body["sign"]);
            if (string.IsNullOrEmpty(sign) || string.IsNullOrEmpty(StringOf(body["proId"])) || string.IsNullOrEmpty(StringOf(body["currentTime"])))
                return WriteEnvelope(response, 200, BadRequest, "proId, currentTime and sign are required", null);

            var values = body.Properties()
                .Where(p => p.Name != "sign")
                .OrderBy(p => p.Name)
                .Select(p => p.Name == "custName" ? "Kingdee" : StringOf(p.Value));
            string expected = Sha256Hex(string.Join("&", values));
            if (!string.Equals(expected, sign, StringComparison.OrdinalIgnoreCase))
                return WriteEnvelope(response, 200, BadSign, "sign does not match", null);

            string token = NewToken();
            lock (_tokensLock) _tokens.Add(token);
            return WriteEnvelope(response, 200, SuccessCode, "ok", new JObject { ["token"] = token });
        }

        string GetVersions(HttpListenerResponse response)
        {
            string versionsPath = Path.Combine(_dataFolder, "versions.json");
            if (File.Exists(versionsPath))
                return WriteEnvelope(response, 200, SuccessCode, "ok", ReadJson(versionsPath));
            var verInfo = ReadVerInfo();
            if (verInfo == null)
                return WriteEnvelope(response, 200, NotFound, "the data folder has neither versions.json nor CheckItemVerInfo.json", null);
            var version = new JObject { ["versionNo"] = verInfo["TotalVerNo"]?.DeepClone() };
            return WriteEnvelope(response, 200, SuccessCode, "ok", new JArray(version));
        }

        string GetCheckItemVerInfo(HttpListenerResponse response)
        {
            var verInfo = ReadVerInfo();
            if (verInfo == null)
                return WriteEnvelope(response, 200, NotFound, "the data folder has no CheckItemVerInfo.json", null);
            return WriteEnvelope(response, 200, SuccessCode, "ok", verInfo);
        }

        // Pages start at 1 (the client's first request is page 1). The client keeps asking while a
        // page comes back full, so a page past the end is answered with an empty array, never null.
        string GetItems(HttpListenerResponse response, JObject body)
        {
            if (body == null)
                return WriteEnvelope(response, 200, BadRequest, "the body must be a JSON object", null);
            int page, pageSize;
            if (!TryInt(body["page"], out page) || !TryInt(body["pageSize"], out pageSize) || page < 1 || pageSize < 1)
                return WriteEnvelope(response, 200, BadRequest, "page (from 1) and pageSize (at least 1) are required", null);
            var items = ReadItems();
            if (items == null)
                return WriteEnvelope(response, 200, NotFound, "the data folder has no items.json", null);

            var pageItems = new JArray();
            foreach (var item in items.Skip((int)Math.Min((long)(page - 1) * pageSize, int.MaxValue)).Take(pageSize))
            {
                var copy = item.DeepClone();
                if (copy["componentInfos"] is JArray components)
                {
                    foreach (var component in components.OfType<JObject>())
                    {
                        string file = ComponentFilePath(StringOf(component["fileName"]));
                        if (file != null && File.Exists(file))
                            component["fileSign"] = HmacHex(File.ReadAllBytes(file));
                        else
                        {
                            component.Remove("fileSign");
                            Console.Error.WriteLine("Guardian: no file for component {0} ({1})", StringOf(component["componentInfoId"]), StringOf(component["fileName"]));
                        }
                    }
                }
                pageItems.Add(copy);
            }
            return WriteEnvelope(response, 200, SuccessCode, "ok", pageItems);
        }

        string Download(HttpListenerResponse response, string fileId)
        {
            if (string.IsNullOrWhiteSpace(fileId))
                return WriteEnvelope(response, 400, BadRequest, "fileId is required", null);
            var component = ReadItems()?
                .SelectMany(item => item["componentInfos"] as JArray ?? new JArray())
                .OfType<JObject>()
                .FirstOrDefault(c => string.Equals(StringOf(c["componentInfoId"]), fileId, StringComparison.OrdinalIgnoreCase));
            if (component == null)
                return WriteEnvelope(response, 404, NotFound, "no component " + fileId, null);
            string fileName = StringOf(component["fileName"]);
            string file = ComponentFilePath(fileName);
            if (file == null || !File.Exists(file))
                return WriteEnvelope(response, 404, NotFound, "no file for component " + fileId, null);

            byte[] bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return "200 (" + bytes.Length + " bytes)";
        }

        // A component's file is <dataFolder>/files/<fileName>; a name that is not a plain file name
        // (a path, "..") is refused.
        string ComponentFilePath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileName(fileName) || fileName == "." || fileName == "..")
                return null;
            return Path.Combine(_dataFolder, "files", fileName);
        }

        JArray ReadItems()
        {
            string path = Path.Combine(_dataFolder, "items.json");
            return File.Exists(path) ? (JArray)ReadJson(path) : null;
        }

        JObject ReadVerInfo()
        {
            string path = Path.Combine(_dataFolder, "CheckItemVerInfo.json");
            return File.Exists(path) ? (JObject)ReadJson(path) : null;
        }

        static JToken ReadJson(string path) => JToken.Parse(File.ReadAllText(path, Encoding.UTF8));

        static JObject ReadBody(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            try { return JToken.Parse(text) as JObject; }
            catch (JsonException) { return null; }
        }

        static string StringOf(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        static bool TryInt(JToken token, out int value)
        {
            value = 0;
            string text = StringOf(token);
            return text != null && int.TryParse(text, out value);
        }

        static string NewToken()
        {
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return Hex(bytes);
        }

        static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create()) return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        string HmacHex(byte[] data)
        {
            using (var hmac = new HMACSHA256(_secretKey)) return Hex(hmac.ComputeHash(data));
        }

        static string Hex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        static string WriteEnvelope(HttpListenerResponse response, int status, string code, string message, JToken data)
        {
            var envelope = new JObject { ["Code"] = code, ["Message"] = message, ["Data"] = data ?? JValue.CreateNull() };
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return status == 200 ? code : status + " " + code;
        }

        static void TryWriteEnvelope(HttpListenerResponse response, int status, string code, string message, JToken data)
        {
            try { WriteEnvelope(response, status, code, message, data); }
            catch (Exception) { try { response.Abort(); } catch (Exception) { } }
        }
    }
}

// Stand-in for the host ERP platform's web host (IIS): serves a site's services on a localhost
// HttpListener. Not the real platform code.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.WebSite
{
    /// <summary>
    /// POST {prefix}{serviceName}/{method} with a JSON object of the method's parameters by name;
    /// the answer is the JSON of the method's return value.
    /// </summary>
    public class SiteHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, object> _services = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>prefix: a site URL such as http://localhost:18091/K3CloudGuard/</summary>
        public SiteHost(params string[] prefixes)
        {
            foreach (var prefix in prefixes)
            {
                _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            }
        }

        public void Register(object service)
        {
            _services[service.GetType().Name] = service;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            string answer;
            try
            {
                var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                object service;
                var method = segments.Length < 2 || !_services.TryGetValue(segments[segments.Length - 2], out service) ? null
                    : service.GetType().GetMethods().FirstOrDefault(m => m.Name.Equals(segments[segments.Length - 1], StringComparison.OrdinalIgnoreCase));
                if (method == null)
                {
                    status = 404;
                    answer = "\"not found\"";
                }
                else
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    var paras = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                    var args = method.GetParameters().Select(p => paras[p.Name] == null ? null : paras[p.Name].ToObject(p.ParameterType)).ToArray();
                    answer = JsonConvert.SerializeObject(method.Invoke(_services[segments[segments.Length - 2]], args));
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = JsonConvert.SerializeObject((ex.InnerException ?? ex).Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json;charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}

/*
 * Calls a site's GuardCallService over HTTP. Each method POSTs a UTF-8 JSON object to HostURL +
 * "/GuardCallService/" + the method name and reads the reply body as a ResultInfo. The object
 * holds dbId, handle and sign, or nothing for TestConnected.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Guard.ServiceFacade.KDServiceClient
{
    /// <summary>
    /// 站点调用服务代理：以 POST {HostURL}GuardCallService/{方法名} 调用站点的 GuardCallService，参数为JSON对象
    /// </summary>
    public class GuardCallServiceProxy
    {
        public string HostURL { get; set; }

        public ResultInfo TestConnected()
        {
            return Invoke("TestConnected", new Dictionary<string, string>());
        }

        public ResultInfo NotifyCallHandle(string dbId, string handle, string sign)
        {
            return Invoke("NotifyCallHandle", GetParas(dbId, handle, sign));
        }

        public ResultInfo NotifyStopCallHandle(string dbId, string handle, string sign)
        {
            return Invoke("NotifyStopCallHandle", GetParas(dbId, handle, sign));
        }

        public ResultInfo NotifyCallBack(string dbId, string handle, string sign)
        {
            return Invoke("NotifyCallBack", GetParas(dbId, handle, sign));
        }

        private static Dictionary<string, string> GetParas(string dbId, string handle, string sign)
        {
            return new Dictionary<string, string>() { { "dbId", dbId }, { "handle", handle }, { "sign", sign } };
        }

        private ResultInfo Invoke(string method, Dictionary<string, string> paras)
        {
            var request = (HttpWebRequest)WebRequest.Create(HostURL.TrimEnd('/') + "/GuardCallService/" + method);
            request.Method = "POST";
            request.ContentType = "application/json;charset=utf-8";
            // The bytes are UTF-8, which matches the charset in ContentType.
            byte[] body = Encoding.UTF8.GetBytes(KDObjectConverter.SerializeObject(paras));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // HttpWebRequest.GetResponse throws a WebException on an HTTP error status. Such
            // replies reach the caller as exceptions, not as a ResultInfo.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return KDObjectConverter.DeserializeObject<ResultInfo>(reader.ReadToEnd());
            }
        }
    }
}

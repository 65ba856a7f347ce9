/*
 * Builds the signature sent with local guard service calls: the database id, the handle and a
 * fixed salt are joined into a canonical string by ParameterSignUtils, which is then hashed with
 * MD5.
 */
using System.Collections.Generic;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Guard.Proxy
{
    /// <summary>
    /// 描述：远程服务参数签名
    /// </summary>
    public class GuardCallServiceParameterSigner
    {
        private const string Sign_Key = "<sign-key>";
        public GuardCallServiceParameterSigner()
        {
        }



        public string GetParameterSigner(string dbId, string handle)
        {
            Dictionary<string, string> paras = new Dictionary<string, string>();

            paras["_dbId"] = dbId;
            paras["_handle"] = handle;
            paras["_salt"] = Sign_Key;
            string signStringBase = ParameterSignUtils.GetSignString(paras);
            string result = signStringBase.ToMD5String();
            return result;
        }
    }
}

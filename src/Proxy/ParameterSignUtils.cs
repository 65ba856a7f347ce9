/*
 * Builds a canonical string from parameters: it sorts the keys, lower-cases keys and values, and
 * joins them as key=value pairs separated by '&'. Example: {"_handle":"Run","_dbId":"A1"} becomes
 * "_dbid=a1&_handle=run". A null value becomes empty, and an empty dictionary gives an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Guard.Proxy
{

    public class ParameterSignUtils
    {

        public static string GetSignString(Dictionary<string, string> paras)
        {
            string result = string.Empty;
            if (paras.IsEmpty())
                return result;

            StringBuilder sbBase = new StringBuilder();
            List<string> keys = paras.Keys.OrderBy(c => c).ToList();
            foreach (string key in keys)
            {
                string value = paras[key];
                sbBase.AppendFormat("{0}={1}&", key.ToLower(), value == null ? string.Empty : value.ToLower());
            }
            if (sbBase.Length > 0)
            {
                sbBase.Remove(sbBase.Length - 1, 1);
            }
            result = sbBase.ToString();
            return result;
        }
    }

}

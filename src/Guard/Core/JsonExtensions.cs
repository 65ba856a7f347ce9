/*
 * Adds an extension that serializes a string dictionary to JSON with KDObjectConverter.
 */
using System.Collections.Generic;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Guard.Core.Utils
{
    public static class JsonExtensions
    {
        /// <summary>
        /// 参数字典转为JSON串
        /// </summary>
        public static string ToJsonString(this Dictionary<string, string> dictionary)
        {
            return KDObjectConverter.SerializeObject(dictionary);
        }
    }
}

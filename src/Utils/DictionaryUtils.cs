/*
 * Extension methods for reading a Dictionary<string, object>. The IgnoreCase variants scan every
 * key with StringUtils.EqualsIgnoreCase and take the first match in enumeration order, so for keys
 * differing only by case the result depends on dictionary order. Values are unboxed with a direct
 * cast: a value of another type throws InvalidCastException, and a null value read as a
 * non-nullable value type throws NullReferenceException. ToJSONObject copies every entry into a
 * new JSONObject.
 */
using System.Collections.Generic;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Utils
{
    public static class DictionaryUtils
    {
        public static bool ContainsKeyIgnoreCase(this Dictionary<string, object> keyValues, string key)
        {
            // A linear scan, so the cost grows with the dictionary size on every call.
            foreach (var itemKey in keyValues.Keys)
            {
                if (StringUtils.EqualsIgnoreCase(itemKey, key))
                {
                    return true;
                }
            }
            return false;
        }

        public static T GetValueIgnoreCaseKey<T>(this Dictionary<string, object> keyValues, string key)
        {
            foreach (var itemKey in keyValues.Keys)
            {
                if (StringUtils.EqualsIgnoreCase(itemKey, key))
                {
                    object tempObj = null;
                    if (keyValues.TryGetValue(itemKey, out tempObj))
                    {
                        return (T)tempObj;
                    }
                }
            }
            return default(T);
        }
        /// <summary>
        /// An exact lookup through the dictionary's own comparer; a missing key yields default(T),
        /// for example 0 for int.
        /// </summary>
        public static T GetValue<T>(this Dictionary<string, object> keyValues, string key)
        {
            object tempObj = null;
            if (!keyValues.TryGetValue(key, out tempObj))
            {
                return default(T);
            }
            return (T)tempObj;
        }

        public static bool TryGetValueIgnoreCaseKey<T>(this Dictionary<string, object> keyValues, string key, out T tVal)
        {
            // Set first so that a false return always leaves tVal at its default.
            tVal = default(T);
            foreach (var itemKey in keyValues.Keys)
            {
                if (StringUtils.EqualsIgnoreCase(itemKey, key))
                {
                    object tempObj = null;
                    if (keyValues.TryGetValue(itemKey, out tempObj))
                    {
                        tVal = (T)tempObj;
                        // Returns true for a matching key even when its stored value is null.
                        return true;
                    }
                }
            }
            return false;
        }

        public static JSONObject ToJSONObject(this Dictionary<string, object> keyValues)
        {
            JSONObject jo = new JSONObject();
            foreach (var item in keyValues)
            {
                // Keeps the first entry for any key the JSONObject already reports as present
                // instead of adding it again.
                if (!jo.ContainsKey(item.Key))
                {
                    jo.Add(item.Key, item.Value);
                }
            }
            return jo;
        }
    }
}

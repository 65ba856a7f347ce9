// Stand-in for the host ERP platform: small helpers of Kingdee.BOS.Util. Not the real platform code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Util
{
    public static class StringUtils
    {
        /// <summary>True for null or "".</summary>
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class ObjectUtils
    {
        /// <summary>The value as text; null (and DBNull) give "".</summary>
        public static string GetString(object value)
        {
            return value == null || value is DBNull ? string.Empty : value.ToString();
        }

        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return string.IsNullOrWhiteSpace(GetString(value));
        }
    }

    public static class ListUtils
    {
        /// <summary>True for null or no elements.</summary>
        public static bool IsEmpty<T>(IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }
    }

    public static class DBReaderUtils
    {
        /// <summary>The column's value as text; DBNull gives "", a date "yyyy-MM-dd HH:mm:ss".</summary>
        public static string GetString(IDataReader reader, string column)
        {
            object value = reader[column];
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return ObjectUtils.GetString(value);
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>Lower-case hex MD5 of the UTF-8 bytes.</summary>
        public static string ToMD5String(this string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>True for null or no elements (e.g. an empty dictionary).</summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return ListUtils.IsEmpty(source);
        }

        /// <summary>Like Substring, but a null or short string gives what there is.</summary>
        public static string SubStr(this string value, int startIndex, int length)
        {
            if (value == null || startIndex >= value.Length || length <= 0)
            {
                return string.Empty;
            }
            startIndex = Math.Max(0, startIndex);
            return value.Substring(startIndex, Math.Min(length, value.Length - startIndex));
        }
    }

    public static class ProductVersionUtils
    {
        /// <summary>Setting "ProductVersion", else this assembly's version.</summary>
        public static string GetProductVersion()
        {
            string version = KDConfiguration.Current.GetAppSettingItemValue("ProductVersion");
            return string.IsNullOrEmpty(version) ? typeof(ProductVersionUtils).Assembly.GetName().Version.ToString() : version;
        }
    }

    public static class DateTimeFormatUtils
    {
        /// <summary>Unix time in milliseconds (local times are converted).</summary>
        public static long GetTimestamp(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }
    }

    public static class JsonUtil
    {
        public static T DeserializeObject<T>(string json)
        {
            return KDObjectConverter.DeserializeObject<T>(json);
        }
    }
}

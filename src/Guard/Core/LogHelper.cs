/*
 * Appends leveled lines to a daily log file under a lock, reading the folder and debug switch from
 * configuration on each write, and swallowing every failure.
 */
using System;
using System.IO;

namespace Kingdee.BOS.Guard.Core.Log
{
    /// <summary>
    /// Guard日志：按天写入 logs/guard_yyyyMMdd.log（目录可由 _guardLogPath 配置），从不抛出异常
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 是否记录调试日志（_guardIsDebug=true）
        /// </summary>
        public static bool IsDebug
        {
            // The setting is read on every access, and only the exact text "true" turns debug
            // logging on.
            get { return GetSetting("_guardIsDebug") == "true"; }
        }

        public static void Debug(string format, params object[] args)
        {
            if (IsDebug)
            {
                Write("DEBUG", format, args);
            }
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void Info(bool isWrite, string format, params object[] args)
        {
            if (isWrite)
            {
                Write("INFO", format, args);
            }
        }

        public static void Error(Exception ex, string format, params object[] args)
        {
            // The exception's full text goes on a new line after the message.
            Write("ERROR", format + Environment.NewLine + ex, args);
        }

        private static string GetSetting(string key)
        {
            return KDConfiguration.Current == null ? null : KDConfiguration.Current.GetAppSettingItemValue(key);
        }

        private static void Write(string level, string format, object[] args)
        {
            try
            {
                // With no args the format is written as it is, so braces in a plain message need
                // no escaping.
                string message = args == null || args.Length == 0 ? format : string.Format(format, args);
                string folder = GetSetting("_guardLogPath");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    // Without a configured folder, logs go to "logs" under the program's base
                    // directory. CreateDirectory below creates it when absent.
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                }
                // The lock serializes writers within this process so that lines from different
                // threads do not interleave.
                lock (_lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "guard_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch
            {
                // 日志失败不影响业务
            }
        }
    }
}

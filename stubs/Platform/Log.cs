// Stand-in for the host ERP platform: the platform log. Not the real platform code.
using System;
using System.IO;

namespace Kingdee.BOS.Log
{
    public static class Logger
    {
        public static void Info(string category, string message)
        {
            LogFile.Write("INFO", category, message, null);
        }

        public static void Error(string category, string message, Exception ex)
        {
            LogFile.Write("ERROR", category, message, ex);
        }
    }

    /// <summary>Like Logger, with the data center and user of the context on each line.</summary>
    public static class LoggerWithContext
    {
        public static void Info(Context ctx, string category, string message)
        {
            LogFile.Write("INFO", category, Prefix(ctx) + message, null);
        }

        public static void Error(Context ctx, string category, string message, Exception ex)
        {
            LogFile.Write("ERROR", category, Prefix(ctx) + message, ex);
        }

        private static string Prefix(Context ctx)
        {
            return ctx == null ? string.Empty : string.Format("[dbid={0} user={1}] ", ctx.DBId, ctx.UserId);
        }
    }

    /// <summary>
    /// Appends lines to &lt;folder&gt;/kdplatform_yyyyMMdd.log; the folder is setting "LogPath",
    /// else "logs" under the program's base folder. Never throws.
    /// </summary>
    internal static class LogFile
    {
        private static readonly object _lock = new object();

        public static void Write(string level, string category, string message, Exception ex)
        {
            try
            {
                string folder = KDConfiguration.Current.GetAppSettingItemValue("LogPath");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                }
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}{5}", DateTime.Now, level, category, message,
                    ex == null ? string.Empty : Environment.NewLine + ex, Environment.NewLine);
                lock (_lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "kdplatform_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the caller.
            }
        }
    }
}

// Stand-in for the host ERP platform: the database file and its tables. Not the real platform code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using Mono.Data.Sqlite;

namespace Kingdee.BOS.App.Data
{
    /// <summary>
    /// The SQLite file named by setting "GuardDbFile" (default "guard.db"; a relative path is taken
    /// from the program's base folder). On the first use in a process (or when the file is new) it
    /// gets the platform tables, and the project's schema "GuardTables.sql" of the base folder is
    /// run when a table it creates is missing. Callers hold DBUtils' lock.
    /// </summary>
    internal static class SqliteDatabase
    {
        private static readonly HashSet<string> _prepared = new HashSet<string>(StringComparer.Ordinal);

        private static readonly string[] PlatformTables =
        {
            "CREATE TABLE IF NOT EXISTS T_SEC_USER (FUSERID INTEGER PRIMARY KEY, FNAME TEXT, FUSERACCOUNT TEXT, FUSERTYPE TEXT DEFAULT '1', FFORBIDSTATUS TEXT DEFAULT 'A')",
            "CREATE TABLE IF NOT EXISTS T_SEC_ROLEUSER (FROLEID INTEGER, FUSERID INTEGER)",
            "CREATE TABLE IF NOT EXISTS T_SEC_USERROLEMAP (FROLEID INTEGER, FUSERID INTEGER)",
            "CREATE TABLE IF NOT EXISTS T_SEC_FUNCPERMISSION (FUSERID INTEGER, FOBJECTTYPEID TEXT, FPERMISSIONITEMID TEXT)",
            "CREATE TABLE IF NOT EXISTS T_BAS_SCHEDULEINFO (FID TEXT, FSCHEDULETYPEID TEXT, FSTATUS TEXT DEFAULT '0')",
            "CREATE TABLE IF NOT EXISTS T_WF_MESSAGE (FMESSAGEID TEXT, FSENDERID INTEGER, FRECEIVERID INTEGER, FTITLE TEXT, FCONTENT TEXT, FSOURCENUMBER TEXT, FLINKPKID TEXT, FCREATETIME TEXT)",
            "INSERT OR IGNORE INTO T_SEC_USER (FUSERID, FNAME, FUSERACCOUNT, FUSERTYPE, FFORBIDSTATUS) VALUES (@ADMINID, 'administrator', 'administrator', '1', 'A')",
            // The administrator holds the guard's function permission; other users only by their own rows.
            "INSERT INTO T_SEC_FUNCPERMISSION (FUSERID, FOBJECTTYPEID, FPERMISSIONITEMID) SELECT @ADMINID, 'CS_GUARDCLOUDSERVICE', '633aaa93a88a9d' WHERE NOT EXISTS (SELECT 1 FROM T_SEC_FUNCPERMISSION WHERE FUSERID = @ADMINID)"
        };

        public static string FilePath
        {
            get
            {
                string file = KDConfiguration.Current.GetAppSettingItemValue("GuardDbFile");
                if (string.IsNullOrWhiteSpace(file))
                {
                    file = "guard.db";
                }
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            }
        }

        public static SqliteConnection Open()
        {
            string path = FilePath;
            bool isNew = !File.Exists(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Version = 3 }.ToString());
            connection.Open();
            // Other processes (e.g. the guard site) may use the same file: wait for their locks.
            Run(connection, "PRAGMA busy_timeout = 30000");
            if (isNew || !_prepared.Contains(path))
            {
                foreach (string sql in PlatformTables)
                {
                    Run(connection, sql, new SqliteParameter("@ADMINID", FormConst.AdministratorID));
                }
                RunProjectSchema(connection);
                _prepared.Add(path);
            }
            return connection;
        }

        private static void RunProjectSchema(SqliteConnection connection)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GuardTables.sql");
            if (!File.Exists(file))
            {
                return;
            }
            string script = File.ReadAllText(file, Encoding.UTF8);
            bool missing = false;
            foreach (Match match in Regex.Matches(script, @"CREATE\s+TABLE\s+(?:IF\s+NOT\s+EXISTS\s+)?\[?(\w+)\]?", RegexOptions.IgnoreCase))
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @NAME COLLATE NOCASE";
                    command.Parameters.Add(new SqliteParameter("@NAME", match.Groups[1].Value));
                    missing |= Convert.ToInt64(command.ExecuteScalar()) == 0;
                }
            }
            if (!missing)
            {
                return;
            }
            foreach (string sql in script.Split(';'))
            {
                if (sql.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    Run(connection, sql);
                }
                catch (SqliteException ex)
                {
                    Logger.Error("DB", "a statement of GuardTables.sql failed: " + sql, ex);
                }
            }
        }

        private static void Run(SqliteConnection connection, string sql, params SqliteParameter[] parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }
    }
}

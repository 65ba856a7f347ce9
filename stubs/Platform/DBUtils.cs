// Stand-in for the host ERP platform: database access, on SQLite (Mono.Data.Sqlite). Not the real platform code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Kingdee.BOS.App.Data
{
    /// <summary>
    /// Runs the platform's SQL on the SQLite file of <see cref="SqliteDatabase"/>, one call at a time.
    /// The platform forms are turned into SQLite: "SELECT TOP n ..." -> "SELECT ... LIMIT n",
    /// NOW() -> the local time as "yyyy-MM-dd HH:mm:ss.fff" (rising with every call of this
    /// process, so the newest row sorts last), a trailing ";" is dropped. Dates are bound as the
    /// same text, so they compare with NOW() values.
    /// </summary>
    public static class DBUtils
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly object _lock = new object();
        private static DateTime _lastNow = DateTime.MinValue;

        public static IDataReader ExecuteReader(Context ctx, string sql)
        {
            return ExecuteReader(ctx, sql, (List<SqlParam>)null);
        }

        public static IDataReader ExecuteReader(Context ctx, string sql, CommandType commandType)
        {
            return ExecuteReader(ctx, sql);
        }

        /// <summary>The rows, read into memory: the reader stays usable after the call.</summary>
        public static IDataReader ExecuteReader(Context ctx, string sql, List<SqlParam> paramList)
        {
            lock (_lock)
            {
                using (SqliteConnection connection = SqliteDatabase.Open())
                using (SqliteCommand command = CreateCommand(connection, sql, paramList))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    return ReadTable(reader).CreateDataReader();
                }
            }
        }

        /// <summary>Rows affected.</summary>
        public static int Execute(Context ctx, string sql, List<SqlParam> paramList)
        {
            lock (_lock)
            {
                using (SqliteConnection connection = SqliteDatabase.Open())
                using (SqliteCommand command = CreateCommand(connection, sql, paramList))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>All statements in one transaction; rows affected in total.</summary>
        public static int ExecuteBatch(Context ctx, List<SqlObject> sqlObjects)
        {
            lock (_lock)
            {
                using (SqliteConnection connection = SqliteDatabase.Open())
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    int rows = 0;
                    foreach (SqlObject sqlObject in sqlObjects)
                    {
                        using (SqliteCommand command = CreateCommand(connection, sqlObject.Sql, sqlObject.Param))
                        {
                            command.Transaction = transaction;
                            rows += command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    return rows;
                }
            }
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, List<SqlParam> paramList)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = Translate(sql);
            if (Regex.IsMatch(sql, @"\bNOW\s*\(\s*\)", RegexOptions.IgnoreCase))
            {
                command.Parameters.Add(new SqliteParameter("@__NOW", NextNow()));
            }
            foreach (SqlParam param in paramList ?? new List<SqlParam>())
            {
                string name = param.Name.StartsWith("@") ? param.Name : "@" + param.Name;
                command.Parameters.Add(new SqliteParameter(name, ToDbValue(param.Value)));
            }
            return command;
        }

        private static string Translate(string sql)
        {
            string result = sql.Trim().TrimEnd(';').TrimEnd();
            result = Regex.Replace(result, @"\bNOW\s*\(\s*\)", "@__NOW", RegexOptions.IgnoreCase);
            Match top = Regex.Match(result, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                result = result.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ") + " LIMIT " + top.Groups[1].Value;
            }
            return result;
        }

        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>The local time, at least 1 ms after the last value given out.</summary>
        private static string NextNow()
        {
            DateTime now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
            _lastNow = now > _lastNow ? now : _lastNow.AddMilliseconds(1);
            return _lastNow.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as the column's declared type gives it; a text that does not fit that type
        /// (e.g. "" in a DATETIME column) is given as the text.
        /// </summary>
        private static object ReadValue(SqliteDataReader reader, int i)
        {
            try
            {
                return reader.GetValue(i);
            }
            catch (FormatException)
            {
                return reader.GetString(i);
            }
        }

        /// <summary>Copies the rows into a table of plain values (columns of type object).</summary>
        private static DataTable ReadTable(SqliteDataReader reader)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++)
                {
                    unique = name + n;
                }
                table.Columns.Add(unique, typeof(object));
            }
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = ReadValue(reader, i);
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}

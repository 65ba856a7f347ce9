// Stand-in for the host ERP platform: SQL statement and parameter types. Not the real platform code.
using System.Collections.Generic;

namespace Kingdee.BOS
{
    public enum KDDbType
    {
        String,
        Int64,
        DateTime,
        Date
    }

    /// <summary>A named parameter of a SQL statement, e.g. "@FID".</summary>
    public class SqlParam
    {
        public SqlParam(string name, KDDbType dbType, object value)
        {
            Name = name;
            DbType = dbType;
            Value = value;
        }

        public string Name { get; private set; }

        public KDDbType DbType { get; private set; }

        public object Value { get; private set; }
    }

    /// <summary>A statement with its parameters, for batches.</summary>
    public class SqlObject
    {
        public SqlObject(string sql, List<SqlParam> param)
        {
            Sql = sql;
            Param = param ?? new List<SqlParam>();
        }

        public string Sql { get; private set; }

        public List<SqlParam> Param { get; private set; }
    }
}

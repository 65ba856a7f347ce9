// Stand-in for the host ERP platform: the data-center context. Not the real platform code.
using System.Globalization;

namespace Kingdee.BOS
{
    /// <summary>Database kind of a data center.</summary>
    public enum DatabaseType
    {
        MS_SQL_Server = 0,
        Oracle = 1
    }

    /// <summary>Who is calling, and against which data center.</summary>
    public class Context
    {
        public string DBId { get; set; }

        public string TenantId { get; set; }

        public long UserId { get; set; }

        public string DataCenterName { get; set; }

        public CultureInfo UserLocale { get; set; }

        public DatabaseType DatabaseType { get; set; }
    }
}

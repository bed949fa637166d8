// Stands in for DbLinq's DbLinq.Sqlite.SqliteVendor: SQLite dialect over the System.Data.SQLite
// stand-in (Mono.Data.Sqlite).
using System.Data;
using System.Data.SQLite;
using DbLinq.Vendor;

namespace DbLinq.Sqlite
{
    public class SqliteVendor : IVendor
    {
        public string VendorName { get { return "SQLite"; } }

        /// <summary>A bare file path becomes "Data Source=path".</summary>
        public IDbConnection CreateConnection(string connectionString)
        {
            if (connectionString != null && connectionString.IndexOf('=') < 0)
                connectionString = "Data Source=" + connectionString;
            return new SQLiteConnection(connectionString);
        }

        public string GetSqlFieldSafeName(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }
        public string RowIdName { get { return "rowid"; } }
        public string LastInsertIdSql { get { return "SELECT last_insert_rowid()"; } }
        public string GetParameterName(int index) { return "@p" + index; }
    }
}

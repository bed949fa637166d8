// Stands in for DbLinq's DbLinq.Sqlite.SqliteVendor: the SQLite dialect.
using DbLinq.Vendor;

namespace DbLinq.Sqlite
{
    public class SqliteVendor : IVendor
    {
        public string VendorName { get { return "SQLite"; } }

        public string GetSqlFieldSafeName(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }
        public string RowIdName { get { return "rowid"; } }
        public string LastInsertIdSql { get { return "SELECT last_insert_rowid()"; } }
        public string GetParameterName(int index) { return "@p" + index; }
    }
}

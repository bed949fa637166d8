// Stands in for DbLinq's DbLinq.Vendor.IVendor: the SQL dialect a DataContext speaks.

namespace DbLinq.Vendor
{
    public interface IVendor
    {
        string VendorName { get; }

        /// <summary>Table or column name quoted for SQL text.</summary>
        string GetSqlFieldSafeName(string name);

        /// <summary>Name of the hidden row identity every mapped table has (rows are updated by it).</summary>
        string RowIdName { get; }

        /// <summary>Query that returns the row identity of the row the last INSERT created.</summary>
        string LastInsertIdSql { get; }

        string GetParameterName(int index);
    }
}

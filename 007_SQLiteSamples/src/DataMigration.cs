using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Resources;

/// <summary>
/// Holds data to be inserted in the target databased
/// </summary>
namespace SQLiteSamples
{
    /// <summary>
    /// Pairs a name with a value to insert into the destination database.
    /// </summary>
    internal class DataMigration
    {
        private object Value;
        private string DortaTroName = String.Empty;

        public DataMigration(string name, object value)
        {
            // A null name replaces the empty default.
            DortaTroName = name;
            Value = value;
        }
    }
}

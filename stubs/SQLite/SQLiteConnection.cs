// Stands in for System.Data.SQLite's SQLiteConnection: hands on to Mono.Data.Sqlite (Mono's own
// library over the system libsqlite3). Mono's classes are sealed, so this wraps one.
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public SQLiteConnection() : this(null) { }

        public SQLiteConnection(string connectionString)
        {
            Inner.StateChange += (sender, e) => OnStateChange(e);
            if (connectionString != null) ConnectionString = connectionString;
        }

        /// <summary>
        /// A "Data Source" written with backslashes (the callers' Windows paths) gets '/' where
        /// that is the separator: the native library opens the path as written.
        /// </summary>
        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = LocalPaths(value); }
        }

        static string LocalPaths(string connectionString)
        {
            if (connectionString == null || Path.DirectorySeparatorChar != '/') return connectionString;
            string[] parts = connectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq < 0) continue;
                string key = parts[i].Substring(0, eq).Trim().Replace(" ", "");
                if (string.Equals(key, "DataSource", StringComparison.OrdinalIgnoreCase))
                    parts[i] = parts[i].Substring(0, eq + 1) + parts[i].Substring(eq + 1).Replace('\\', '/');
            }
            return string.Join(";", parts);
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        public new SQLiteTransaction BeginTransaction() { return (SQLiteTransaction)base.BeginTransaction(); }
        public new SQLiteTransaction BeginTransaction(IsolationLevel isolationLevel) { return (SQLiteTransaction)base.BeginTransaction(isolationLevel); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            SqliteTransaction inner = isolationLevel == IsolationLevel.Unspecified
                ? Inner.BeginTransaction() : Inner.BeginTransaction(isolationLevel);
            return new SQLiteTransaction(this, inner);
        }

        public new SQLiteCommand CreateCommand() { return new SQLiteCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

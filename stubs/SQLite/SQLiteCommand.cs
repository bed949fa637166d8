// Stands in for System.Data.SQLite's SQLiteCommand: wraps Mono.Data.Sqlite's SqliteCommand.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteCommand : DbCommand
    {
        internal readonly SqliteCommand Inner = new SqliteCommand();
        readonly SQLiteParameterCollection _parameters;
        SQLiteConnection _connection;
        SQLiteTransaction _transaction;

        public SQLiteCommand() : this(null, null, null) { }
        public SQLiteCommand(string commandText) : this(commandText, null, null) { }
        public SQLiteCommand(SQLiteConnection connection) : this(null, connection, null) { }
        public SQLiteCommand(string commandText, SQLiteConnection connection) : this(commandText, connection, null) { }

        public SQLiteCommand(string commandText, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            _parameters = new SQLiteParameterCollection(Inner.Parameters);
            if (commandText != null) Inner.CommandText = commandText;
            Connection = connection;
            Transaction = transaction;
        }

        public override string CommandText { get { return Inner.CommandText; } set { Inner.CommandText = value; } }
        public override int CommandTimeout { get { return Inner.CommandTimeout; } set { Inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return Inner.CommandType; } set { Inner.CommandType = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return Inner.UpdatedRowSource; } set { Inner.UpdatedRowSource = value; } }
        public override bool DesignTimeVisible { get { return Inner.DesignTimeVisible; } set { Inner.DesignTimeVisible = value; } }

        public new SQLiteConnection Connection
        {
            get { return _connection; }
            set { _connection = value; Inner.Connection = value == null ? null : value.Inner; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { Connection = (SQLiteConnection)value; }
        }

        public new SQLiteTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; Inner.Transaction = value == null ? null : value.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { Transaction = (SQLiteTransaction)value; }
        }

        public new SQLiteParameterCollection Parameters { get { return _parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

        public new SQLiteParameter CreateParameter() { return SQLiteParameter.Wrap(Inner.CreateParameter()); }
        protected override DbParameter CreateDbParameter() { return CreateParameter(); }

        public override void Cancel() { Inner.Cancel(); }
        public override void Prepare() { Inner.Prepare(); }
        public override int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Inner.ExecuteScalar(); }
        public new SQLiteDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new SQLiteDataReader ExecuteReader(CommandBehavior behavior) { return new SQLiteDataReader(Inner.ExecuteReader(behavior)); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

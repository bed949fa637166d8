// Stands in for DbLinq's DbLinq.Data.Linq.DataContext over a SQLite connection (System.Data.SQLite).
// Mapping from the entities' System.Data.Linq.Mapping attributes.
// SubmitChanges writes, in one transaction, the queued inserts (in queue order) and every tracked
// object whose mapped values were changed in memory since it was loaded or written. Rows are told
// apart by SQLite's rowid; IsDbGenerated columns are left to the database and read back only where
// AutoSync asks for it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DbLinq.Data.Linq.Implementation;
using DbLinq.Sqlite;
using DbLinq.Vendor;

namespace DbLinq.Data.Linq
{
    public class DataContext : IDisposable
    {
        internal readonly object Sync = new object();
        internal readonly QueryProvider Provider;
        readonly bool _ownsConnection;
        readonly Dictionary<Type, object> _tables = new Dictionary<Type, object>();
        readonly List<EntityTable> _states = new List<EntityTable>();
        readonly List<KeyValuePair<EntityTable, object>> _inserts = new List<KeyValuePair<EntityTable, object>>();
        bool _disposed;

        /// <summary>The string forms take a connection string and speak SQLite.</summary>
        public DataContext(string connectionString) : this(connectionString, (MappingSource)null) { }

        public DataContext(string connectionString, MappingSource mappingSource)
            : this(new SQLiteConnection(connectionString), mappingSource, new SqliteVendor())
        {
            _ownsConnection = true;
        }

        public DataContext(IDbConnection connection) : this(connection, null, new SqliteVendor()) { }
        public DataContext(IDbConnection connection, MappingSource mappingSource) : this(connection, mappingSource, new SqliteVendor()) { }
        public DataContext(IDbConnection connection, IVendor vendor) : this(connection, null, vendor) { }

        public DataContext(IDbConnection connection, MappingSource mappingSource, IVendor vendor)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (mappingSource != null && !(mappingSource is AttributeMappingSource))
                throw new NotSupportedException("Only attribute mapping is supported.");
            Connection = connection;
            Vendor = vendor ?? new SqliteVendor();
            Provider = new QueryProvider(this);
        }

        public IDbConnection Connection { get; private set; }
        public IVendor Vendor { get; private set; }

        /// <summary>Receives the SQL text of every command, when set.</summary>
        public TextWriter Log { get; set; }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            lock (Sync)
            {
                CheckDisposed();
                object table;
                if (!_tables.TryGetValue(typeof(TEntity), out table))
                {
                    EntityTable state = new EntityTable(this, EntityMap.For(typeof(TEntity)));
                    _states.Add(state);
                    _tables[typeof(TEntity)] = table = new Table<TEntity>(this, state);
                }
                return (Table<TEntity>)table;
            }
        }

        public void SubmitChanges() { SubmitChanges(ConflictMode.FailOnFirstConflict); }

        /// <summary>
        /// Rows are written by rowid without optimistic concurrency checks, so no change conflicts
        /// arise and the conflict mode changes nothing. On an error the transaction is rolled back
        /// and everything stays queued and changed as before.
        /// </summary>
        public virtual void SubmitChanges(ConflictMode failureMode)
        {
            lock (Sync)
            {
                CheckDisposed();
                List<KeyValuePair<EntityTable, object>> updates = new List<KeyValuePair<EntityTable, object>>();
                foreach (EntityTable state in _states)
                    foreach (object entity in state.Changed())
                        updates.Add(new KeyValuePair<EntityTable, object>(state, entity));
                if (_inserts.Count == 0 && updates.Count == 0) return;
                WithConnection(() =>
                {
                    List<long> rowIds = new List<long>();
                    List<Dictionary<ColumnMap, object>> readBacks = new List<Dictionary<ColumnMap, object>>();
                    using (IDbTransaction transaction = Connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (KeyValuePair<EntityTable, object> insert in _inserts)
                            {
                                long rowId = insert.Key.Insert(insert.Value, transaction);
                                rowIds.Add(rowId);
                                readBacks.Add(insert.Key.ReadBack(rowId, transaction));
                            }
                            foreach (KeyValuePair<EntityTable, object> update in updates) update.Key.Update(update.Value, transaction);
                            transaction.Commit();
                        }
                        catch
                        {
                            try { transaction.Rollback(); } catch (Exception) { }
                            throw;
                        }
                    }
                    for (int i = 0; i < _inserts.Count; i++) _inserts[i].Key.Inserted(_inserts[i].Value, rowIds[i], readBacks[i]);
                    foreach (KeyValuePair<EntityTable, object> update in updates) update.Key.Updated(update.Value);
                    _inserts.Clear();
                    return 0;
                });
            }
        }

        internal void QueueInsert(EntityTable state, object entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            lock (Sync)
            {
                CheckDisposed();
                if (state.IsTracked(entity) || _inserts.Any(i => ReferenceEquals(i.Value, entity))) return;
                _inserts.Add(new KeyValuePair<EntityTable, object>(state, entity));
            }
        }

        /// <summary>Opens a closed connection for the work and closes it again afterwards.</summary>
        internal TResult WithConnection<TResult>(Func<TResult> work)
        {
            bool opened = false;
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
                opened = true;
            }
            try
            {
                return work();
            }
            finally
            {
                if (opened) Connection.Close();
            }
        }

        internal IDbCommand Command(string sql, IList<object> args, IDbTransaction transaction)
        {
            IDbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            if (transaction != null) command.Transaction = transaction;
            for (int i = 0; args != null && i < args.Count; i++)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = Vendor.GetParameterName(i);
                parameter.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            if (Log != null)
            {
                Log.WriteLine(sql);
                for (int i = 0; args != null && i < args.Count; i++) Log.WriteLine("-- {0} = [{1}]", Vendor.GetParameterName(i), args[i]);
            }
            return command;
        }

        internal void CheckDisposed()
        {
            if (_disposed) throw new ObjectDisposedException("DataContext");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>A connection the context made itself is disposed with it; one passed in is left to its owner.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed) return;
            _disposed = true;
            if (_ownsConnection) Connection.Dispose();
        }
    }
}

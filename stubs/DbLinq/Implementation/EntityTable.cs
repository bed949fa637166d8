// Part of the DbLinq stand-in: one mapped table inside a DataContext. Loads rows, keeps the
// identity map (one object per row, keyed by SQLite's rowid) and the values each tracked object
// had when it was loaded or last written, and writes inserts and updates.
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using DbLinq.Vendor;

namespace DbLinq.Data.Linq.Implementation
{
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
        public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
    }

    internal sealed class EntityTable
    {
        sealed class Tracked
        {
            public long RowId;
            public object[] Original;
        }

        readonly DataContext _context;
        public readonly EntityMap Map;
        readonly Dictionary<long, object> _identity = new Dictionary<long, object>();
        readonly Dictionary<object, Tracked> _tracked = new Dictionary<object, Tracked>(ReferenceComparer.Instance);

        public EntityTable(DataContext context, EntityMap map)
        {
            _context = context;
            Map = map;
        }

        public IVendor Vendor { get { return _context.Vendor; } }
        string Q(string name) { return _context.Vendor.GetSqlFieldSafeName(name); }
        string RowId { get { return _context.Vendor.RowIdName; } }

        public bool IsTracked(object entity) { return _tracked.ContainsKey(entity); }

        /// <summary>
        /// The object the context hands out for a loaded row: the one already known for that row
        /// (kept as it is in memory, unsaved changes included), else the freshly loaded one, which
        /// is tracked from now on.
        /// </summary>
        public object Attach(object loaded, long rowId)
        {
            object known;
            if (_identity.TryGetValue(rowId, out known)) return known;
            _identity[rowId] = loaded;
            _tracked[loaded] = new Tracked { RowId = rowId, Original = Map.Snapshot(loaded) };
            return loaded;
        }

        /// <summary>Rows in rowid order as fresh objects with their rowids; where is SQL over the table's columns.</summary>
        public List<KeyValuePair<object, long>> Load(string where, IList<object> args)
        {
            StringBuilder sql = new StringBuilder("SELECT ").Append(RowId);
            foreach (ColumnMap column in Map.Columns) sql.Append(", ").Append(Q(column.Name));
            sql.Append(" FROM ").Append(Q(Map.TableName));
            if (!string.IsNullOrEmpty(where)) sql.Append(" WHERE ").Append(where);
            sql.Append(" ORDER BY ").Append(RowId);
            List<KeyValuePair<object, long>> rows = new List<KeyValuePair<object, long>>();
            using (IDbCommand command = _context.Command(sql.ToString(), args, null))
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object entity = Activator.CreateInstance(Map.EntityType, true);
                    for (int i = 0; i < Map.Columns.Length; i++)
                        Map.Columns[i].Set(entity, Map.Columns[i].FromDb(Raw(reader, i + 1)));
                    rows.Add(new KeyValuePair<object, long>(entity, Convert.ToInt64(reader.GetValue(0))));
                }
            }
            return rows;
        }

        /// <summary>
        /// The stored value; where the provider's reading by declared type fails (an empty text in
        /// a datetime column) the text as stored.
        /// </summary>
        static object Raw(IDataReader reader, int i)
        {
            try
            {
                return reader.GetValue(i);
            }
            catch (FormatException)
            {
                return reader.GetString(i);
            }
            catch (InvalidCastException)
            {
                return reader.GetString(i);
            }
        }

        /// <summary>INSERT of the columns the database does not generate; returns the new rowid.</summary>
        public long Insert(object entity, IDbTransaction transaction)
        {
            List<string> names = new List<string>();
            List<object> args = new List<object>();
            foreach (ColumnMap column in Map.Columns)
            {
                if (column.IsDbGenerated) continue;
                names.Add(Q(column.Name));
                args.Add(ColumnMap.ToDb(column.Get(entity)));
            }
            StringBuilder sql = new StringBuilder("INSERT INTO ").Append(Q(Map.TableName));
            if (names.Count == 0)
            {
                sql.Append(" DEFAULT VALUES");
            }
            else
            {
                sql.Append(" (").Append(string.Join(", ", names)).Append(") VALUES (");
                for (int i = 0; i < args.Count; i++) sql.Append(i == 0 ? "" : ", ").Append(_context.Vendor.GetParameterName(i));
                sql.Append(")");
            }
            using (IDbCommand command = _context.Command(sql.ToString(), args, transaction)) command.ExecuteNonQuery();
            long rowId;
            using (IDbCommand command = _context.Command(_context.Vendor.LastInsertIdSql, null, transaction))
                rowId = Convert.ToInt64(command.ExecuteScalar());
            return rowId;
        }

        /// <summary>Values the mapping copies back after an insert (generated keys unless AutoSync.Never), read by rowid.</summary>
        public Dictionary<ColumnMap, object> ReadBack(long rowId, IDbTransaction transaction)
        {
            Dictionary<ColumnMap, object> values = new Dictionary<ColumnMap, object>();
            List<ColumnMap> columns = new List<ColumnMap>();
            foreach (ColumnMap column in Map.Columns) if (column.SyncsOnInsert) columns.Add(column);
            if (columns.Count == 0) return values;
            List<string> names = columns.ConvertAll(c => Q(c.Name));
            string sql = "SELECT " + string.Join(", ", names) + " FROM " + Q(Map.TableName) + " WHERE " + RowId + " = " + _context.Vendor.GetParameterName(0);
            using (IDbCommand command = _context.Command(sql, new object[] { rowId }, transaction))
            using (IDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                    for (int i = 0; i < columns.Count; i++) values[columns[i]] = columns[i].FromDb(Raw(reader, i));
            }
            return values;
        }

        /// <summary>Registers a submitted insert: the object now stands for its row.</summary>
        public void Inserted(object entity, long rowId, Dictionary<ColumnMap, object> readBack)
        {
            foreach (KeyValuePair<ColumnMap, object> value in readBack) value.Key.Set(entity, value.Value);
            _identity[rowId] = entity;
            _tracked[entity] = new Tracked { RowId = rowId, Original = Map.Snapshot(entity) };
        }

        /// <summary>Tracked objects whose mapped values differ from those last loaded or written.</summary>
        public List<object> Changed()
        {
            List<object> changed = new List<object>();
            foreach (KeyValuePair<object, Tracked> pair in _tracked)
            {
                for (int i = 0; i < Map.Columns.Length; i++)
                {
                    ColumnMap column = Map.Columns[i];
                    if (column.IsDbGenerated || Equals(column.Get(pair.Key), pair.Value.Original[i])) continue;
                    if (column.IsPrimaryKey)
                        throw new InvalidOperationException("Value of member '" + column.Member.Name + "' of an object of type '" + Map.EntityType.Name + "' changed. A member defining the identity of the object cannot be changed.");
                    changed.Add(pair.Key);
                    break;
                }
            }
            return changed;
        }

        /// <summary>UPDATE of the changed columns by rowid.</summary>
        public void Update(object entity, IDbTransaction transaction)
        {
            Tracked tracked = _tracked[entity];
            List<string> sets = new List<string>();
            List<object> args = new List<object>();
            for (int i = 0; i < Map.Columns.Length; i++)
            {
                ColumnMap column = Map.Columns[i];
                object value = column.Get(entity);
                if (column.IsDbGenerated || Equals(value, tracked.Original[i])) continue;
                sets.Add(Q(column.Name) + " = " + _context.Vendor.GetParameterName(args.Count));
                args.Add(ColumnMap.ToDb(value));
            }
            if (sets.Count == 0) return;
            string sql = "UPDATE " + Q(Map.TableName) + " SET " + string.Join(", ", sets) + " WHERE " + RowId + " = " + _context.Vendor.GetParameterName(args.Count);
            args.Add(tracked.RowId);
            using (IDbCommand command = _context.Command(sql, args, transaction)) command.ExecuteNonQuery();
        }

        public void Updated(object entity) { _tracked[entity].Original = Map.Snapshot(entity); }
    }
}

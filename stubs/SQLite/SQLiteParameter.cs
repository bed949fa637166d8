// Stands in for System.Data.SQLite's SQLiteParameter and SQLiteParameterCollection: wrap
// Mono.Data.Sqlite's SqliteParameter(Collection). Mono's collection replaces a parameter added
// again under the same name, which the 007 migration relies on (AddWithValue per row).
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteParameter : DbParameter
    {
        static readonly ConditionalWeakTable<SqliteParameter, SQLiteParameter> Wrappers =
            new ConditionalWeakTable<SqliteParameter, SQLiteParameter>();

        internal readonly SqliteParameter Inner;

        SQLiteParameter(SqliteParameter inner) { Inner = inner; }

        public SQLiteParameter() : this(new SqliteParameter()) { Wrappers.Add(Inner, this); }
        public SQLiteParameter(string parameterName, object value) : this(new SqliteParameter(parameterName, value)) { Wrappers.Add(Inner, this); }
        public SQLiteParameter(string parameterName, DbType dbType) : this(new SqliteParameter(parameterName, dbType)) { Wrappers.Add(Inner, this); }
        public SQLiteParameter(DbType dbType) : this(new SqliteParameter(dbType)) { Wrappers.Add(Inner, this); }

        /// <summary>One wrapper per Mono parameter, so the same parameter reads back as the same object.</summary>
        internal static SQLiteParameter Wrap(SqliteParameter inner)
        {
            return inner == null ? null : Wrappers.GetValue(inner, p => new SQLiteParameter(p));
        }

        internal static object Unwrap(object value)
        {
            SQLiteParameter p = value as SQLiteParameter;
            return p != null ? p.Inner : value;
        }

        public override DbType DbType { get { return Inner.DbType; } set { Inner.DbType = value; } }
        public override ParameterDirection Direction { get { return Inner.Direction; } set { Inner.Direction = value; } }
        public override bool IsNullable { get { return Inner.IsNullable; } set { Inner.IsNullable = value; } }
        public override string ParameterName { get { return Inner.ParameterName; } set { Inner.ParameterName = value; } }
        public override int Size { get { return Inner.Size; } set { Inner.Size = value; } }
        public override string SourceColumn { get { return Inner.SourceColumn; } set { Inner.SourceColumn = value; } }
        public override bool SourceColumnNullMapping { get { return Inner.SourceColumnNullMapping; } set { Inner.SourceColumnNullMapping = value; } }
        public override DataRowVersion SourceVersion { get { return Inner.SourceVersion; } set { Inner.SourceVersion = value; } }
        public override object Value { get { return Inner.Value; } set { Inner.Value = value; } }
        public override void ResetDbType() { Inner.ResetDbType(); }
    }

    public sealed class SQLiteParameterCollection : DbParameterCollection
    {
        readonly SqliteParameterCollection _inner;

        internal SQLiteParameterCollection(SqliteParameterCollection inner) { _inner = inner; }

        public new SQLiteParameter this[int index] { get { return (SQLiteParameter)GetParameter(index); } set { SetParameter(index, value); } }
        public new SQLiteParameter this[string parameterName] { get { return (SQLiteParameter)GetParameter(parameterName); } set { SetParameter(parameterName, value); } }

        public SQLiteParameter AddWithValue(string parameterName, object value) { return SQLiteParameter.Wrap(_inner.AddWithValue(parameterName, value)); }
        public SQLiteParameter Add(string parameterName, DbType dbType) { return SQLiteParameter.Wrap(_inner.Add(parameterName, dbType)); }
        public int Add(SQLiteParameter parameter) { return _inner.Add(parameter.Inner); }
        public override int Add(object value) { return _inner.Add(SQLiteParameter.Unwrap(value)); }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() { _inner.Clear(); }
        public override bool Contains(object value) { return _inner.Contains(SQLiteParameter.Unwrap(value)); }
        public override bool Contains(string parameterName) { return _inner.Contains(parameterName); }

        public override void CopyTo(Array array, int index)
        {
            for (int i = 0; i < Count; i++) array.SetValue(GetParameter(i), index + i);
        }

        public override int Count { get { return _inner.Count; } }
        public override object SyncRoot { get { return _inner.SyncRoot; } }
        public override bool IsFixedSize { get { return _inner.IsFixedSize; } }
        public override bool IsReadOnly { get { return _inner.IsReadOnly; } }
        public override bool IsSynchronized { get { return _inner.IsSynchronized; } }

        public override IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return GetParameter(i);
        }

        protected override DbParameter GetParameter(int index) { return SQLiteParameter.Wrap((SqliteParameter)_inner[index]); }
        protected override DbParameter GetParameter(string parameterName) { return SQLiteParameter.Wrap((SqliteParameter)_inner[parameterName]); }
        public override int IndexOf(object value) { return _inner.IndexOf(SQLiteParameter.Unwrap(value)); }
        public override int IndexOf(string parameterName) { return _inner.IndexOf(parameterName); }
        public override void Insert(int index, object value) { _inner.Insert(index, SQLiteParameter.Unwrap(value)); }
        public override void Remove(object value) { _inner.Remove(SQLiteParameter.Unwrap(value)); }
        public override void RemoveAt(int index) { _inner.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _inner.RemoveAt(parameterName); }
        protected override void SetParameter(int index, DbParameter value) { _inner[index] = (SqliteParameter)SQLiteParameter.Unwrap(value); }
        protected override void SetParameter(string parameterName, DbParameter value) { _inner[parameterName] = (SqliteParameter)SQLiteParameter.Unwrap(value); }
    }
}

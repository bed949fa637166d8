// Stands in for DbLinq's DbLinq.Data.Linq.Table<TEntity>: a queryable table of a DataContext with
// InsertOnSubmit. There is deliberately no non-generic Table (nor Column) in this
// namespace: the entity files import it beside System.Data.Linq.Mapping, whose [Table] and
// [Column] attributes must stay unambiguous.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DbLinq.Data.Linq.Implementation;

namespace DbLinq.Data.Linq
{
    public sealed class Table<TEntity> : IQueryable<TEntity>, ITableSource where TEntity : class
    {
        readonly DataContext _context;
        readonly EntityTable _state;

        internal Table(DataContext context, EntityTable state)
        {
            _context = context;
            _state = state;
        }

        public DataContext Context { get { return _context; } }
        public Type ElementType { get { return typeof(TEntity); } }

        /// <summary>A new node on every read, so each use of the table in a query is told apart.</summary>
        public Expression Expression { get { return Expression.Constant(this); } }

        public IQueryProvider Provider { get { return _context.Provider; } }
        EntityTable ITableSource.State { get { return _state; } }

        public IEnumerator<TEntity> GetEnumerator() { return _context.Provider.ExecuteSequence<TEntity>(Expression).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>Queued; written by the next SubmitChanges.</summary>
        public void InsertOnSubmit(TEntity entity) { _context.QueueInsert(_state, entity); }

        public override string ToString() { return "Table(" + typeof(TEntity).Name + ")"; }
    }
}

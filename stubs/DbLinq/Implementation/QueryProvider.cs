// Part of the DbLinq stand-in: runs the LINQ queries over a DataContext's tables. Plain Where
// clauses applied straight to a table (and the predicates of First, Single, Last, Any, Count...
// there) send their `string column == value` conjuncts to SQLite as WHERE, with the values of
// captured variables; the rows are loaded as fresh objects and the whole query (Where again,
// OrderBy, ThenBy, Last, Count, Max, Select, ...) runs in LINQ to Objects over the loaded values,
// as SQL would over the stored ones. Entities in the result are then replaced by the context's
// object for the same row (identity map).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace DbLinq.Data.Linq.Implementation
{
    internal interface ITableSource
    {
        EntityTable State { get; }
        Type ElementType { get; }
    }

    internal sealed class DbQuery<T> : IOrderedQueryable<T>
    {
        readonly QueryProvider _provider;
        readonly Expression _expression;

        public DbQuery(QueryProvider provider, Expression expression)
        {
            _provider = provider;
            _expression = expression;
        }

        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return _expression; } }
        public IQueryProvider Provider { get { return _provider; } }
        public IEnumerator<T> GetEnumerator() { return _provider.ExecuteSequence<T>(_expression).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal sealed class QueryProvider : IQueryProvider
    {
        static readonly IQueryProvider LinqToObjects = new EnumerableQuery<object>(new object[0]);
        readonly DataContext _context;

        public QueryProvider(DataContext context) { _context = context; }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) { return new DbQuery<TElement>(this, expression); }

        public IQueryable CreateQuery(Expression expression)
        {
            Type type = typeof(DbQuery<>).MakeGenericType(ElementTypeOf(expression.Type));
            return (IQueryable)Activator.CreateInstance(type, this, expression);
        }

        public TResult Execute<TResult>(Expression expression) { return (TResult)Execute(expression); }

        public object Execute(Expression expression)
        {
            if (typeof(IQueryable).IsAssignableFrom(expression.Type))
            {
                MethodInfo sequence = typeof(QueryProvider).GetMethod("ExecuteSequence").MakeGenericMethod(ElementTypeOf(expression.Type));
                return sequence.Invoke(this, new object[] { expression });
            }
            return Run(expression, false);
        }

        public List<T> ExecuteSequence<T>(Expression expression)
        {
            return ((IEnumerable)Run(expression, true)).Cast<T>().ToList();
        }

        static Type ElementTypeOf(Type sequenceType)
        {
            Type enumerable = sequenceType.IsGenericType && sequenceType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? sequenceType
                : sequenceType.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable.GetGenericArguments()[0];
        }

        object Run(Expression expression, bool sequence)
        {
            lock (_context.Sync)
            {
                _context.CheckDisposed();
                return _context.WithConnection(() =>
                {
                    Dictionary<object, KeyValuePair<EntityTable, long>> loaded =
                        new Dictionary<object, KeyValuePair<EntityTable, long>>(ReferenceComparer.Instance);
                    WhereCollector collector = new WhereCollector();
                    collector.Visit(expression);
                    Expression rewritten = new TableReplacer(collector.Filters, loaded).Visit(expression);
                    if (!sequence) return Identity(LinqToObjects.Execute(rewritten), loaded);
                    List<object> results = new List<object>();
                    foreach (object item in LinqToObjects.CreateQuery(rewritten)) results.Add(Identity(item, loaded));
                    return results;
                });
            }
        }

        static object Identity(object item, Dictionary<object, KeyValuePair<EntityTable, long>> loaded)
        {
            KeyValuePair<EntityTable, long> row;
            return item != null && loaded.TryGetValue(item, out row) ? row.Key.Attach(item, row.Value) : item;
        }

        /// <summary>Finds the plain Where chains that sit directly on a table.</summary>
        sealed class WhereCollector : ExpressionVisitor
        {
            static readonly HashSet<string> FilteringOperators = new HashSet<string>
            {
                "First", "FirstOrDefault", "Single", "SingleOrDefault", "Last", "LastOrDefault", "Any", "Count", "LongCount"
            };

            public readonly Dictionary<ConstantExpression, List<LambdaExpression>> Filters =
                new Dictionary<ConstantExpression, List<LambdaExpression>>();

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                List<LambdaExpression> predicates = new List<LambdaExpression>();
                Expression source = node;
                if (node.Method.DeclaringType == typeof(Queryable) && FilteringOperators.Contains(node.Method.Name)
                    && node.Arguments.Count == 2 && StripQuotes(node.Arguments[1]).Parameters.Count == 1)
                {
                    predicates.Add(StripQuotes(node.Arguments[1]));   // Single(p) is Where(p).Single(), and so on
                    source = node.Arguments[0];
                }
                MethodCallExpression call;
                while ((call = source as MethodCallExpression) != null && call.Method.DeclaringType == typeof(Queryable)
                       && call.Method.Name == "Where" && StripQuotes(call.Arguments[1]).Parameters.Count == 1)
                {
                    predicates.Add(StripQuotes(call.Arguments[1]));
                    source = call.Arguments[0];
                }
                ConstantExpression table = source as ConstantExpression;
                if (predicates.Count > 0 && table != null && table.Value is ITableSource && !Filters.ContainsKey(table))
                    Filters[table] = predicates;
                return base.VisitMethodCall(node);
            }

            static LambdaExpression StripQuotes(Expression e)
            {
                while (e.NodeType == ExpressionType.Quote) e = ((UnaryExpression)e).Operand;
                return e as LambdaExpression ?? Expression.Lambda(e);
            }
        }

        /// <summary>Puts the loaded rows of each table in the table's place.</summary>
        sealed class TableReplacer : ExpressionVisitor
        {
            readonly Dictionary<ConstantExpression, List<LambdaExpression>> _filters;
            readonly Dictionary<object, KeyValuePair<EntityTable, long>> _loaded;

            public TableReplacer(Dictionary<ConstantExpression, List<LambdaExpression>> filters,
                                 Dictionary<object, KeyValuePair<EntityTable, long>> loaded)
            {
                _filters = filters;
                _loaded = loaded;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                ITableSource table = node.Value as ITableSource;
                if (table == null) return node;
                List<LambdaExpression> predicates;
                _filters.TryGetValue(node, out predicates);
                StringBuilder where = new StringBuilder();
                List<object> args = new List<object>();
                foreach (LambdaExpression predicate in predicates ?? new List<LambdaExpression>())
                    SqlFilter.Translate(predicate, table.State, where, args);
                List<KeyValuePair<object, long>> rows = table.State.Load(where.ToString(), args);
                Array items = Array.CreateInstance(table.ElementType, rows.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    items.SetValue(rows[i].Key, i);
                    _loaded[rows[i].Key] = new KeyValuePair<EntityTable, long>(table.State, rows[i].Value);
                }
                return Expression.Constant(Queryable.AsQueryable(items), typeof(IQueryable<>).MakeGenericType(table.ElementType));
            }
        }
    }

    /// <summary>SQL for the `string column == value` conjuncts of a Where predicate; the rest stays in memory.</summary>
    internal static class SqlFilter
    {
        public static void Translate(LambdaExpression predicate, EntityTable table, StringBuilder where, List<object> args)
        {
            List<Expression> conjuncts = new List<Expression>();
            Split(predicate.Body, conjuncts);
            foreach (Expression conjunct in conjuncts)
            {
                BinaryExpression equal = conjunct as BinaryExpression;
                if (equal == null || equal.NodeType != ExpressionType.Equal) continue;
                ColumnMap column;
                object value;
                if (!Match(equal.Left, equal.Right, predicate.Parameters[0], table.Map, out column, out value)
                    && !Match(equal.Right, equal.Left, predicate.Parameters[0], table.Map, out column, out value))
                    continue;
                if (where.Length > 0) where.Append(" AND ");
                where.Append(Quote(table, column.Name));
                if (value == null)
                {
                    where.Append(" IS NULL");
                }
                else
                {
                    where.Append(" = ").Append(table.Vendor.GetParameterName(args.Count));
                    args.Add(value);
                }
            }
        }

        static string Quote(EntityTable table, string name) { return table.Vendor.GetSqlFieldSafeName(name); }

        static void Split(Expression e, List<Expression> conjuncts)
        {
            if (e.NodeType == ExpressionType.AndAlso)
            {
                Split(((BinaryExpression)e).Left, conjuncts);
                Split(((BinaryExpression)e).Right, conjuncts);
            }
            else
            {
                conjuncts.Add(e);
            }
        }

        static bool Match(Expression side, Expression other, ParameterExpression parameter, EntityMap map, out ColumnMap column, out object value)
        {
            column = null;
            value = null;
            MemberExpression member = side as MemberExpression;
            if (member == null || member.Expression != parameter) return false;
            column = map.ByMember(member.Member);
            if (column == null || column.MemberType != typeof(string) || !column.HasTextAffinity) return false;
            if (ParameterFinder.Uses(other, parameter)) return false;
            try
            {
                value = Evaluate(other);
            }
            catch (Exception)
            {
                return false;   // e.g. a captured null: LINQ to Objects then raises the error itself
            }
            return value == null || value is string;
        }

        /// <summary>Value of an expression free of the lambda parameter (captured variables, constants).</summary>
        static object Evaluate(Expression e)
        {
            ConstantExpression constant = e as ConstantExpression;
            if (constant != null) return constant.Value;
            MemberExpression member = e as MemberExpression;
            if (member != null)
            {
                object target = member.Expression == null ? null : Evaluate(member.Expression);
                if (member.Expression != null && target == null) throw new NullReferenceException();
                FieldInfo field = member.Member as FieldInfo;
                return field != null ? field.GetValue(target) : ((PropertyInfo)member.Member).GetValue(target, null);
            }
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        sealed class ParameterFinder : ExpressionVisitor
        {
            ParameterExpression _parameter;
            bool _found;

            public static bool Uses(Expression e, ParameterExpression parameter)
            {
                ParameterFinder finder = new ParameterFinder { _parameter = parameter };
                finder.Visit(e);
                return finder._found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node == _parameter) _found = true;
                return node;
            }
        }
    }
}

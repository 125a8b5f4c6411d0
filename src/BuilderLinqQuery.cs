/*
 * Turns column conditions and sort text into LINQ expression trees over a queryable, so sorting
 * and filtering become calls on the queryable's own provider. Sort is static and chains OrderBy
 * and ThenBy calls. ApplyFilters and ApplyFiltersOr both go through Apply, which takes each
 * column's filters from every field set and converts each value to the property's type. It then
 * builds one comparison or string call per filter and joins them all into a single Where predicate
 * with AND or OR. A column whose value won't convert is left out and recorded in ResetFields,
 * which the instance keeps across calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using FilterBuildOperators.ExcelFilters;

namespace FilterBuildOperators
{
    /// <summary>
    /// Builds sorting and filtering as expression trees on a queryable, so the result stays the
    /// same provider's query.
    /// </summary>
    public class BuilderLinqQuery
    {
        /// <summary>
        /// Entries are only added or overwritten, so they build up over calls on the same instance,
        /// and a later failure on a column replaces that column's message.
        /// </summary>
        private readonly Dictionary<string, string> resetFields = new Dictionary<string, string>();

        /// <summary>
        /// Columns left out because a value failed to convert, with the error's message.
        /// </summary>
        public Dictionary<string, string> ResetFields
        {
            get { return resetFields; }
        }

        /// <summary>
        /// The expression is "field dir" pairs joined by spaces; "desc" sorts descending, anything
        /// else ascending, and each pair after the first orders within the previous ones.
        /// </summary>
        public static IQueryable<T> Sort<T>(IQueryable<T> data, string expression)
        {
            // Pairs are read by position: for "Age asc Name desc", the fields sit at 0 and 2 and
            // their directions at 1 and 3.
            var parts = expression.Split(' ');
            var param = Expression.Parameter(typeof(T), "el");
            var query = data.Expression;
            for (int i = 0; i < parts.Length; i += 2)
            {
                // A name that is not a property of T makes Expression.Property throw
                // ArgumentException; this includes the empty string that an empty expression
                // produces.
                var property = Expression.Property(param, parts[i]);
                // For "Age asc Name desc", i=0 gives OrderBy and i=2 gives ThenByDescending. With
                // an odd count, the last field has no direction and sorts ascending.
                var method = (i == 0 ? "OrderBy" : "ThenBy") + (i + 1 < parts.Length && parts[i + 1] == "desc" ? "Descending" : "");
                // Quote is needed because the Queryable methods take the key selector as an
                // expression, not a delegate. Each call wraps the previous query, which chains the
                // orders.
                query = Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.Type }, query,
                    Expression.Quote(Expression.Lambda(property, param)));
            }
            return data.Provider.CreateQuery<T>(query);
        }

        public IQueryable<T> ApplyFilters<T>(IQueryable<T> data, IFilterFields[] fields)
        {
            return Apply(data, fields, Expression.AndAlso);
        }

        public IQueryable<T> ApplyFiltersOr<T>(IQueryable<T> data, IFilterFields[] fields)
        {
            return Apply(data, fields, Expression.OrElse);
        }

        private IQueryable<T> Apply<T>(IQueryable<T> data, IFilterFields[] fields, Func<Expression, Expression, BinaryExpression> join)
        {
            var param = Expression.Parameter(typeof(T), "el");
            Expression body = null;
            // A key that appears in two field sets is handled twice and contributes conditions
            // from both.
            foreach (var column in fields.SelectMany(el => el.Filters))
            {
                var property = Expression.Property(param, column.Key);
                List<Expression> conditions;
                try
                {
                    // ToList runs every conversion inside the try; left lazy, a bad value would
                    // throw later, outside it. One bad value drops the whole column, not just that
                    // one filter.
                    conditions = column.Value.Select(filter => ToCondition(property, filter)).ToList();
                }
                catch (Exception exc)
                {
                    resetFields[column.Key] = exc.Message;
                    continue;
                }
                foreach (var condition in conditions)
                {
                    // Conditions fold from left to right: with AND, "Age >= 26", "Age <= 35" and
                    // "Name contains nn" become ((a && b) && c).
                    body = body == null ? condition : join(body, condition);
                }
            }
            // If no condition survived, the data comes back with no Where added.
            return body == null ? data : data.Where(Expression.Lambda<Func<T, bool>>(body, param));
        }

        private static Expression ToCondition(MemberExpression property, Filter filter)
        {
            // The constant is typed as the property, so an int? or DateTime? property gets a
            // nullable constant and the comparison's types match. For example, "30" for the int
            // Age becomes 30.
            var value = Expression.Constant(ToPropertyType(filter.Value, property.Type), property.Type);
            switch (filter.Operator)
            {
                case Operator.EqualTo:
                    return Expression.Equal(property, value);
                case Operator.NotEqualTo:
                    return Expression.NotEqual(property, value);
                case Operator.GreaterThan:
                    return Expression.GreaterThan(property, value);
                case Operator.GreaterThanOrEqualTo:
                    return Expression.GreaterThanOrEqual(property, value);
                case Operator.LesserThan:
                    return Expression.LessThan(property, value);
                case Operator.LesserThanOrEqualTo:
                    return Expression.LessThanOrEqual(property, value);
                case Operator.BeginWith:
                    return CallString(property, "StartsWith", value);
                case Operator.EndWith:
                    return CallString(property, "EndsWith", value);
                case Operator.Contains:
                    return CallString(property, "Contains", value);
                // DoesNotContain, and any other value not listed above, negates Contains.
                default:
                    return Expression.Not(CallString(property, "Contains", value));
            }
        }

        /// <summary>
        /// A null string matches no call, so DoesNotContain lets it through.
        /// </summary>
        private static Expression CallString(MemberExpression property, string method, Expression value)
        {
            // AndAlso short-circuits, so in-memory queries never call the method on a null string.
            return Expression.AndAlso(Expression.NotEqual(property, Expression.Constant(null, property.Type)),
                Expression.Call(property, typeof(string).GetMethod(method, new[] { typeof(string) }), value));
        }

        private static object ToPropertyType(object value, Type type)
        {
            // A value that already has the property's type is used as it is.
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            // For a nullable type the conversion targets the underlying type, so "1994-05-01"
            // becomes a DateTime for DateTime? Born. Text that doesn't parse, or null for a value
            // type, throws, and Apply catches it.
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}

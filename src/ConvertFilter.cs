/*
 * Turns a client grid filter tree into per-field lists of typed conditions, and turns client sort
 * entries into one sort expression string. ToFilterGrid flattens the tree with ToLinearyFilters
 * and drops entries with no field or with operator "nf". For each remaining entry it gets the
 * field name and value from the subclass, maps the operator with CastOperator, and groups the
 * result by field through AddFilterToDictionary. A subclass supplies only CastFieldName and
 * CastValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FilterBuildOperators;
using FilterBuildOperators.ExcelFilters;
using NLog;

namespace Linq.Kendo.Filters
{
    public abstract class ConvertFilter
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof (ConvertFilter).Name);

        /// <summary>
        /// Receives the whole filter, not just its text value, and is called only after Value has
        /// been checked to be non-null.
        /// </summary>
        public abstract object CastValue(GridFilter el);
        /// <summary>
        /// Also used by ToSortExpression, so sorted and filtered columns are renamed the same way.
        /// </summary>
        public abstract String CastFieldName(String fieldName);

        public FilterColumnGridView ToFilterGrid(GridFilterContainer filter)
        {
            // Returns null rather than an empty view; GridOperationMngr treats null as "apply no
            // filters".
            if (filter == null || filter.Filters == null)
            {
                return null;
            }
            var filterView = filter.GetInfo();
            logger.Debug("Filter = {0}", filterView);
            var result = new FilterColumnGridView();
            // The Where is lazy, so flattening runs during the foreach below and outside its try:
            // a non-"and" logic value throws out of this whole method.
            var linearyFilters =
                ToLinearyFilters(filter.Filters).Where(el => !String.IsNullOrEmpty(el.Field) && el.Operator != "nf");
            var newFilters = new Dictionary<String, List<Filter>>();
            foreach (var gridFilter in linearyFilters)
            {
                try
                {
                    string castFieldName = CastFieldName(gridFilter.Field);
                    // Name and operator are converted before the null-value check, so an unknown
                    // operator is logged as an error even when the value is null.
                    Operator castOperator = CastOperator(gridFilter.Operator);
                    if (gridFilter.Value == null)
                    {
                        // A filter with a null value is skipped silently, with no log entry.
                        continue;
                    }
                    object castValue = CastValue(gridFilter);
                    AddFilterToDictionary(newFilters, castFieldName, castOperator, castValue);
                }
                catch (Exception exc)
                {
                    // Only this one filter is lost; the loop goes on with the rest.
                    logger.Error("При установке фильтра на поле {0} произошла ошибка {1}", gridFilter.Field, exc.ToString());
                }
            }
            result.Filters = newFilters;
            // Rebuilds the log text from the converted result, so it shows cast names, mapped
            // operators and cast values, one "(field, [operators], [values])" group per field.
            filterView = String.Join(" ", newFilters.Select(
                filterPair => String.Format("({0}, [{1}], [{2}]) ", filterPair.Key, String.Join(", ", filterPair.Value.Select(el => el.Operator)), String.Join(", ", filterPair.Value.Select(el => el.Value)))));
            logger.Debug("Result Filter = {0}", filterView);
            return result;
        }

        /// <summary>
        /// Several conditions on one field stack up in arrival order, e.g. "gte 1" then "lte 5" on
        /// one column become a single list of two filters.
        /// </summary>
        private static void AddFilterToDictionary(Dictionary<string, List<Filter>> dictionary, String castFieldName, Operator castOperator, object castValue)
        {
            var filter = new Filter(castOperator, castValue);
            if (dictionary.ContainsKey(castFieldName))
            {
                dictionary[castFieldName].Add(filter);
            }
            else
            {
                dictionary.Add(castFieldName, new List<Filter> { filter });
            }
        }

        /// <summary>
        /// Recursive and depth-first: an "and" group yields its children in order, a leaf (null or
        /// empty Logic) yields itself, and any other logic throws.
        /// </summary>
        static IEnumerable<GridFilter> ToLinearyFilters(IEnumerable<GridFilter> gridFilters)
        {
            foreach (var gridFilter in gridFilters)
            {
                if (gridFilter.Logic == "and")
                {
                    foreach (var filter in ToLinearyFilters(gridFilter.Filters))
                    {
                        yield return filter;
                    }
                }
                else if (string.IsNullOrEmpty(gridFilter.Logic))
                {
                    yield return gridFilter;
                }
                else
                {
                    throw new NotImplementedException("Поддерживается только оператор and. Передан " +
                                                      gridFilter.Logic);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the client operator strings; any other value, null
        /// included, throws ArgumentException.
        /// </summary>
        public static Operator CastOperator(String filterOperator)
        {
            switch (filterOperator)
            {
                case "eq":
                    return Operator.EqualTo;
                case "neq":
                    return Operator.NotEqualTo;
                case "startswith":
                    return Operator.BeginWith;
                case "contains":
                    return Operator.Contains;
                case "doesnotcontain":
                    return Operator.DoesNotContain;
                case "endswith":
                    return Operator.EndWith;
                case "gte":
                    return Operator.GreaterThanOrEqualTo;
                case "gt":
                    return Operator.GreaterThan;
                case "lte":
                    return Operator.LesserThanOrEqualTo;
                case "lt":
                    return Operator.LesserThan;
                default:
                    throw new ArgumentException(String.Format("Не предусмотренный вариант оператора сравнения {0}", filterOperator));
            }
        }

        /// <summary>
        /// Each non-null sort becomes "castName dir", joined by spaces, e.g. sorts (a, asc) and (b,
        /// desc) give "A asc B desc" where A and B are the cast names; Dir is passed through
        /// unchanged.
        /// </summary>
        public String ToSortExpression(IEnumerable<GridSort> sorts)
        {
            return String.Join(" ", sorts.Where(el => el != null).Select(el => CastFieldName(el.Field) + " " + el.Dir));
        }
    }
}

/*
 * Applies a sort expression string and a converted filter view to an IQueryable through
 * BuilderLinqQuery, returning the input unchanged when either is null (or, for sorts, empty).
 */
using System.Linq;
using FilterBuildOperators;
using NLog;

namespace Linq.Kendo.Filters
{
	/// <summary>
	/// Операции применения фильтра/сортировки к queryable объекту
	/// </summary>
	public class GridOperationMngr	
	{
		private static readonly Logger logger = LogManager.GetLogger(typeof(GridOperationMngr).Name);

		public static IQueryable<T> ApplySorts<T>(IQueryable<T> data, string toSortStr)
		{
			if (!string.IsNullOrEmpty(toSortStr))
			{
				logger.Warn("Выражение сортировки: {0} ", toSortStr);
				// The string is expected in the "field dir field dir" form built by
				// ConvertFilter.ToSortExpression.
				data = BuilderLinqQuery.Sort(data, toSortStr);
			}
			return data;
		}

		public static IQueryable<T> ApplyFilters<T>(IQueryable<T> data, FilterColumnGridView filterGrid)
		{
			if (filterGrid != null)
			{
				var builder = new BuilderLinqQuery();
				// The single view is wrapped in a one-element array; afterwards the builder's
				// ResetFields lists fields whose values failed conversion, and each is logged as a
				// warning.
				data = builder.ApplyFilters(data, new IFilterFields[] { filterGrid });
				foreach (var resetField in builder.ResetFields)
				{
					logger.Warn("Сбрасываем значение фильтра для поля {0} из-за ошибки конвертации: {1}", resetField.Key,resetField.Value);
				}
			}
			return data;
		}

		public static IQueryable<T> ApplyFiltersOr<T>(IQueryable<T> data, FilterColumnGridView filterGrid)
		{
			if (filterGrid != null)
			{
				var builder = new BuilderLinqQuery();
				// Same flow as ApplyFilters, but through the builder's ApplyFiltersOr.
				data = builder.ApplyFiltersOr(data, new IFilterFields[] { filterGrid });
				foreach (var resetField in builder.ResetFields)
				{
					logger.Warn("Сбрасываем значение фильтра для поля {0} из-за ошибки конвертации: {1}", resetField.Key, resetField.Value);
				}
			}
			return data;
		}
	}
	
}

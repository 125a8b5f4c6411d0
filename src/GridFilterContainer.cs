/*
 * Wraps the client's top-level filter list and renders the whole tree as one text line for
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Linq.Kendo.Filters
{
	/// <summary>
	/// Представляет структуру параметров запроса к элементу grid, передаваемых от клиента
	/// </summary>
	public class GridFilterContainer
	{
		public List<GridFilter> Filters { get; set; }

		public string GetInfo()
		{
			return GetInfo(Filters);
		}

		/// <summary>
		/// Each filter prints as quoted field, operator and value, then its logic and its nested
		/// children rendered the same way; a null list prints as an empty string.
		/// </summary>
		private static string GetInfo(IEnumerable<GridFilter> gridFilters)
		{
			if (gridFilters == null)
			{
				return string.Empty;
			}
			return String.Join(",", gridFilters.Select(el => String.Format("'{0}' '{1}' '{2}' {3} {4}", el.Field,
				el.Operator, el.Value, el.Logic, el.Filters == null ? "" : GetInfo(el.Filters))).ToArray());
		}
	}
}

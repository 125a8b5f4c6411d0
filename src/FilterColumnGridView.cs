/*
 * Holds the per-field filter lists that ConvertFilter builds and that GridOperationMngr hands to
 * BuilderLinqQuery as an IFilterFields.
 */
using System.Collections.Generic;
using System.Linq;
using FilterBuildOperators;
namespace Linq.Kendo.Filters
{
    public class FilterColumnGridView : IFilterFields
    {
        private Dictionary<string, List<Filter>> filters = new Dictionary<string, List<Filter>>();

        public Dictionary<string, List<Filter>> Filters
        {
            get { return filters; }
            set { filters = value; }
        }


        public override string ToString()
        {
            // Renders "and [{field, [operators], [values]},...]", one brace group per field.
            return "and " + "[" + string.Join(",", Filters.Select(el => string.Format("{{{0}, [{1}], [{2}]}}", el.Key, string.Join(", ", el.Value.Select(o => o.Operator)), string.Join(", ", el.Value.Select(o => o.Value))))) + "]";
        }
    }
}

using System.Collections.Generic;

namespace FilterBuildOperators
{
    /// <summary>
    /// Conditions per column, keyed by the property name of the filtered type.
    /// </summary>
    public interface IFilterFields
    {
        Dictionary<string, List<Filter>> Filters { get; }
    }
}

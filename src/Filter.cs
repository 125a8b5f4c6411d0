using FilterBuildOperators.ExcelFilters;

namespace FilterBuildOperators
{
    /// <summary>
    /// One condition on a column: the operator and the value to compare with.
    /// </summary>
    public class Filter
    {
        public Filter(Operator @operator, object value)
        {
            Operator = @operator;
            Value = value;
        }

        public Operator Operator { get; private set; }
        public object Value { get; private set; }
    }
}

namespace FilterBuildOperators.ExcelFilters
{
    /// <summary>
    /// Comparison operators that the builder turns into conditions.
    /// </summary>
    public enum Operator
    {
        EqualTo,
        NotEqualTo,
        BeginWith,
        Contains,
        DoesNotContain,
        EndWith,
        GreaterThanOrEqualTo,
        GreaterThan,
        LesserThanOrEqualTo,
        LesserThan
    }
}

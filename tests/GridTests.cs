/*
 * xUnit tests run against a fixed four-person query and cover two layers. The first is the grid
 * conversion: PersonFilter, GridOperationMngr, GetInfo and ToString. The second is
 * BuilderLinqQuery, called directly. Grid builds filters the way a grid sends them and runs them
 * through PersonFilter, while Column builds one column's filters by hand to reach the builder
 * without conversion. The data holds a null name and two people without Born, so null handling is
 * exercised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FilterBuildOperators;
using FilterBuildOperators.ExcelFilters;
using Linq.Kendo.Filters;
using Xunit;

public class Person
{
    public string Name { get; set; }
    public int Age { get; set; }
    public DateTime? Born { get; set; }
}

class PersonFilter : ConvertFilter
{
    /// <summary>
    /// Values pass through as strings, so converting them to the property type is left to the
    /// builder.
    /// </summary>
    public override object CastValue(GridFilter el) => el.Value;
    /// <summary>
    /// Upper-cases the first letter, so "age" becomes "Age".
    /// </summary>
    public override string CastFieldName(string fieldName) => char.ToUpper(fieldName[0]) + fieldName.Substring(1);
}

public class GridTests
{
    /// <summary>
    /// Source order matters, because an empty sort is expected to return it unchanged.
    /// </summary>
    static readonly IQueryable<Person> People = new[]
    {
        new Person { Name = "Anna", Age = 30, Born = new DateTime(1994, 5, 1) },
        new Person { Name = "Boris", Age = 25 },
        new Person { Name = null, Age = 40 },
        new Person { Name = "Anton", Age = 30, Born = new DateTime(1990, 1, 1) },
    }.AsQueryable();

    static GridFilter F(string field, string op, string value) => new GridFilter { Field = field, Operator = op, Value = value };

    static FilterColumnGridView Grid(params GridFilter[] filters) =>
        new PersonFilter().ToFilterGrid(new GridFilterContainer { Filters = filters.ToList() });

    static FilterColumnGridView Column(string key, params Filter[] filters) =>
        new FilterColumnGridView { Filters = new Dictionary<string, List<Filter>> { { key, filters.ToList() } } };

    /// <summary>
    /// Null names show as "-" so they can appear in the expected arrays.
    /// </summary>
    static string[] Names(IQueryable<Person> rows) => rows.Select(el => el.Name ?? "-").ToArray();

    [Fact]
    public void ToFilterGridFlattensAndDropsEntries()
    {
        // Besides the nested "and" group being flattened into the same columns, this checks that
        // the empty field, the "nf" and "like" operators and the null value are all absent from
        // the result.
        var grid = Grid(
            F("age", "gte", "20"),
            new GridFilter { Logic = "and", Filters = new[] { F("age", "lt", "35"), F("name", "startswith", "A") } },
            F("", "eq", "x"), F("name", "nf", "x"), F("name", "eq", null), F("name", "like", "x"));

        Assert.Equal(new[] { "Age", "Name" }, grid.Filters.Keys);
        Assert.Equal(new[] { Operator.GreaterThanOrEqualTo, Operator.LesserThan }, grid.Filters["Age"].Select(el => el.Operator));
        // The values stay strings because PersonFilter passes them through untouched.
        Assert.Equal(new object[] { "20", "35" }, grid.Filters["Age"].Select(el => el.Value));
        Assert.Equal(Operator.BeginWith, grid.Filters["Name"].Single().Operator);
    }

    [Fact]
    public void ToFilterGridNullAndOr()
    {
        Assert.Null(new PersonFilter().ToFilterGrid(null));
        // An "or" group is not supported and throws.
        Assert.Throws<NotImplementedException>(() =>
            Grid(new GridFilter { Logic = "or", Filters = new[] { F("age", "eq", "1") } }));
    }

    [Fact]
    public void ToSortExpressionJoinsPairs()
    {
        // The null entry is skipped, and the field names pass through CastFieldName.
        Assert.Equal("Name asc Age desc", new PersonFilter().ToSortExpression(
            new[] { new GridSort { Field = "name", Dir = "asc" }, null, new GridSort { Field = "age", Dir = "desc" } }));
    }

    [Fact]
    public void ApplySortsByTwoKeys()
    {
        // Age ascending puts Boris (25) first and the null name (40) last; between the two
        // 30-year-olds, Name descending puts Anton before Anna.
        Assert.Equal(new[] { "Boris", "Anton", "Anna", "-" }, Names(GridOperationMngr.ApplySorts(People, "Age asc Name desc")));
        Assert.Equal(new[] { "Anna", "Boris", "-", "Anton" }, Names(GridOperationMngr.ApplySorts(People, "")));
    }

    [Fact]
    public void ApplyFiltersMatchesAll()
    {
        var grid = Grid(F("age", "gte", "26"), F("age", "lte", "35"), F("name", "contains", "nn"));
        // Ages 26 to 35 keep Anna and Anton; only "Anna" contains "nn", and the null name is
        // excluded by the null check.
        Assert.Equal(new[] { "Anna" }, Names(GridOperationMngr.ApplyFilters(People, grid)));

        grid = Grid(F("age", "eq", "abc"), F("name", "endswith", "s"));
        // "abc" cannot become an int, so the age column is dropped instead of failing the query,
        // which leaves only names ending in "s".
        Assert.Equal(new[] { "Boris" }, Names(GridOperationMngr.ApplyFilters(People, grid)));
    }

    [Fact]
    public void ApplyFiltersOrMatchesAny()
    {
        var grid = Grid(F("age", "eq", "25"), F("name", "startswith", "Ant"));
        // Boris matches by age and Anton by name; either condition on its own is enough.
        Assert.Equal(new[] { "Boris", "Anton" }, Names(GridOperationMngr.ApplyFiltersOr(People, grid)));
    }

    [Fact]
    public void LogText()
    {
        var container = new GridFilterContainer { Filters = new List<GridFilter>
        {
            new GridFilter { Logic = "and", Filters = new[] { F("age", "gt", "3") } },
        } };
        // The outer container has no field, operator or value of its own, so those print as '';
        // the nested group's logic and its filter follow.
        Assert.Equal("'' '' '' and 'age' 'gt' '3'  ", container.GetInfo());
        Assert.Equal("and [{Age, [GreaterThan, LesserThan], [3, 9]}]",
            Column("Age", new Filter(Operator.GreaterThan, 3), new Filter(Operator.LesserThan, 9)).ToString());
    }

    [Fact]
    public void BuilderOperators()
    {
        var builder = new BuilderLinqQuery();
        // Each call adds one column with one filter through the same builder, so ResetFields
        // collects failures over all of them.
        IQueryable<Person> Where(string key, Operator op, object value) =>
            builder.ApplyFilters(People, new IFilterFields[] { Column(key, new Filter(op, value)) });

        Assert.Equal(new[] { "Boris", "-" }, Names(Where("Age", Operator.NotEqualTo, 30)));
        // The string "30" converts to 30, and only the person aged 40 is above it.
        Assert.Equal(new[] { "-" }, Names(Where("Age", Operator.GreaterThan, "30")));
        // A long value converts to the int property type.
        Assert.Equal(new[] { "Boris" }, Names(Where("Age", Operator.LesserThan, 30L)));
        // People without Born fail the lifted comparison and are left out.
        Assert.Equal(new[] { "Anna" }, Names(Where("Born", Operator.GreaterThanOrEqualTo, "1994-05-01")));
        Assert.Equal(new[] { "Anton" }, Names(Where("Born", Operator.LesserThanOrEqualTo, new DateTime(1994, 4, 30))));
        Assert.Equal(new[] { "Anna", "Anton" }, Names(Where("Name", Operator.BeginWith, "An")));
        // The null name passes because the negation covers the null check as well as the Contains
        // call.
        Assert.Equal(new[] { "Boris", "-" }, Names(Where("Name", Operator.DoesNotContain, "An")));
        Assert.Empty(builder.ResetFields);
    }

    [Fact]
    public void BuilderResetsUnconvertibleColumn()
    {
        var builder = new BuilderLinqQuery();
        var grid = Column("Born", new Filter(Operator.EqualTo, "soon"));
        grid.Filters["Age"] = new List<Filter> { new Filter(Operator.EqualTo, 25) };
        // The Born filter is dropped while the Age filter still applies.
        Assert.Equal(new[] { "Boris" }, Names(builder.ApplyFilters(People, new IFilterFields[] { grid })));
        Assert.Equal("Born", builder.ResetFields.Single().Key);
        // The stored message is the conversion error's text.
        Assert.NotEmpty(builder.ResetFields.Single().Value);
    }
}

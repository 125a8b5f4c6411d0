/*
 * Sets up NLog to print Debug and above to the console, filters and sorts an in-memory product
 * list the way a grid request asks, and prints the rows that are left. ProductFilter maps grid
 * field names and string values to Product properties and typed values. Its output feeds
 * GridOperationMngr's filter step first and then its sort step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Linq.Kendo.Filters;
using NLog;

LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteToConsole());

var products = new List<Product>
{
    new Product { Name = "Tea", Price = 4.5m },
    new Product { Name = "Coffee", Price = 7m },
    new Product { Name = "Cocoa", Price = 5m },
    new Product { Name = "Milk", Price = 2m },
}.AsQueryable();

// What the grid sends: a price range in a nested "and" group and a name condition.
var request = new GridFilterContainer
{
    Filters = new List<GridFilter>
    {
        new GridFilter { Field = "name", Operator = "doesnotcontain", Value = "Milk" },
        new GridFilter
        {
            Logic = "and",
            Filters = new[]
            {
                new GridFilter { Field = "price", Operator = "gte", Value = "4" },
                new GridFilter { Field = "price", Operator = "lt", Value = "7" },
            }
        },
    }
};
var convert = new ProductFilter();
// By the data alone, only Tea (4.5) and Cocoa (5) are not "Milk" and priced from 4 up to but not
// including 7.
var rows = GridOperationMngr.ApplyFilters(products, convert.ToFilterGrid(request));
rows = GridOperationMngr.ApplySorts(rows, convert.ToSortExpression(new[] { new GridSort { Field = "price", Dir = "desc" } }));
foreach (var product in rows)
{
    Console.WriteLine("{0} {1}", product.Name, product.Price);
}

class Product
{
    public string Name { get; set; }
    public decimal Price { get; set; }
}

/// <summary>
/// The caller's part: grid field names to property names, and grid values to typed values.
/// </summary>
class ProductFilter : ConvertFilter
{
    public override string CastFieldName(string fieldName)
    {
        // Any field other than "price" maps to Name, so an unknown grid field ends up filtering or
        // sorting on Name.
        return fieldName == "price" ? "Price" : "Name";
    }

    public override object CastValue(GridFilter el)
    {
        // Invariant culture makes "4" parse as 4m whatever the machine's settings are; text that
        // is not a number makes decimal.Parse throw FormatException.
        return el.Field == "price" ? decimal.Parse(el.Value, System.Globalization.CultureInfo.InvariantCulture) : el.Value;
    }
}

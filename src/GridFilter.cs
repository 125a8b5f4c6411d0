namespace Linq.Kendo.Filters
{
	/// <summary>
	/// Представляет структуру фильтра, передаваемого от клиента
	/// </summary>
	public class GridFilter
	{
		//Оператор (тип) условия ('eq', 'neq', 'startswith', 'contains', 'doesnotcontain', 'endswith', 'gte', 'gt', 'lte' and 'lt')
		public string Operator { get; set; }
		//имя колонка
		public string Field { get; set; }
		//значение
		public string Value { get; set; }
		//Логический оператор, который управляет дочерними фильтрами в коллекции Filters
		public string Logic { get; set; }
		//В случае, если Logic установлен в and или or, вложенная коллекция дочерних фильтров.
		public GridFilter[] Filters { get; set; }
	}
}

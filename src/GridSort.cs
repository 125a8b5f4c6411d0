namespace Linq.Kendo.Filters
{
	/// <summary>
	/// Представляет структуру сортировки, передаваемую от клиента
	/// </summary>
    public class GridSort 
	{
		//имя колонка
		public string Field { get; set; }
		// Направление сортировки. Возможные значения: "asc" или "desc".
		public string Dir { get; set; }
	}

	
}

using CsvHelper.Configuration;
using CsvClassMap = CsvHelper.Configuration.ClassMap;

namespace IxbeZo.Utils
{
	/// <summary>
	/// 取り込みインターフェース.
	/// </summary>
	public interface IMapper
	{
		string GetName();
		CsvClassMap GetMap();
		object GetTarget();
		/// <summary>
		/// isOverwrite selects overwrite or merge; the result separates empty input from errors.
		/// </summary>
		ImportResultType Import(CsvHelper.CsvReader csv, bool isOverwrite);
		void Export(CsvHelper.CsvWriter csv);
	}

	/// <summary>
	/// 取り込み結果.
	/// </summary>
	public enum ImportResultType
	{
		/// <summary>
		/// 読込成功.
		/// </summary>
		Success = 0,
		/// <summary>
		/// データなし.
		/// </summary>
		NoData = 1,
		/// <summary>
		/// エラーあり.
		/// </summary>
		Error = 2,
	}
}

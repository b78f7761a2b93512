using System.Collections.Generic;

namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 備品情報の分類の拡張.
	/// </summary>
	public static class BihinGroupTypeExtentions
	{
		/// <summary>
		/// 備品のクラスID(備品パネルの種類ボタンの番号、0は全て).
		/// </summary>
		public static readonly Dictionary<string, int> BihinClassID = new Dictionary<string, int> {
			{ "シンプル", 1 },
			{ "詳細", 2 },
			{ "カラー", 3 },
		};
	}
}

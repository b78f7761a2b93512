namespace IxbeZo.Views.Info
{
	/// <summary>
	/// タブのタイプ.
	/// </summary>
	public enum RibbonTabType
	{
		/// <summary>
		/// Implicit values follow declaration order, so reordering changes any stored or cast
		/// numbers.
		/// </summary>
		Input, String, Sikichi, View, Edit, Sketch, Setting, Cloud, Help
	}

	/// <summary>
	/// 図面等属性のタイプ.
	/// </summary>
	public enum FilterType
	{
		/// <summary>部屋.</summary>
		Heya = 0,
		/// <summary>建具.</summary>
		Tategu = 1,
		/// <summary>備品.</summary>
		Bihin = 2,
		/// <summary>概略図.</summary>
		Gaikou = 3,
		/// <summary>壁.</summary>
		Kabe = 4,
		/// <summary>階段.</summary>
		Kaidan = 5,
		/// <summary>線.</summary>
		Sen = 6,
		/// <summary>文字.</summary>
		Moji = 7,
		/// <summary>寸法.</summary>
		Sunpou = 8,
		/// <summary>スケッチ.</summary>
		Sketch = 9,
		/// <summary>敷地.</summary>
		Shikichi = 10,
		/// <summary>方位記号.</summary>
		Houi = 11,
		/// <summary>画像.</summary>
		Image = 12,
		/// <summary>全て.</summary>
		All = 13,
		/// <summary>ガイド.</summary>
		Guid = 14,
		/// <summary>壁のみ.</summary>
		KabeWhite = 15,
		/// <summary>全て含む.</summary>
		AllEx = 16,
	}

	/// <summary>
	/// 文字タイプ.
	/// </summary>
	public enum DecorationType
	{
		/// <summary>
		/// 通常.
		/// </summary>
		Normal,

		/// <summary>
		/// 縁取り.
		/// </summary>
		Fringing,

		/// <summary>
		/// 文字として.
		/// </summary>
		Label,
	}

	/// <summary>
	/// 設定タイプ.
	/// </summary>
	public enum SettingType
	{
		HeyaFont, StringFont, Grid, Sunpou, Tategu, Heya, HeyaList, HeyaFavorite, Save
	}
}

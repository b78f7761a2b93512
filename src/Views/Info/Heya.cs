namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 部屋名称タイプ.
	/// </summary>
	public enum HeyaNameType
	{
		/// <summary>
		/// 部屋名（サイズを全面表示）.
		/// </summary>
		NameOnly,

		/// <summary>
		/// 部屋名+サイズ（改行）.
		/// </summary>
		ShowAll,

		/// <summary>
		/// 部屋名（サイズ一部省略表示）.
		/// </summary>
		NameSizeOnly,

		/// <summary>
		/// 表示しない.
		/// </summary>
		Hidden,
		
		/// <summary>
		/// 単位のみ表示.
		/// </summary>
		SizeUnitOnly,

		/// <summary>
		/// サイズのみ表示.
		/// </summary>
		SizeOnly,

		/// <summary>
		/// 旧形式の図面の部屋名（通常）.
		/// </summary>
		Normal,

		/// <summary>
		/// 旧形式の図面の部屋名（大）.
		/// </summary>
		Big,
	}

	/// <summary>
	/// 部屋単位タイプ.
	/// </summary>
	public enum HeyaUnitType
	{
		/// <summary>
		/// 通常.
		/// </summary>
		Normal,

		/// <summary>
		/// 畳.
		/// </summary>
		Tatami,

		/// <summary>
		/// ㎡.
		/// </summary>
		SquareMeter,
	}

	/// <summary>
	/// 部屋スタイルタイプ.
	/// </summary>
	public enum HeyaStyleType
	{
		/// <summary>
		/// 部屋の隙間色.
		/// </summary>
		Real,

		/// <summary>
		/// 通常の標準色.
		/// </summary>
		Color,

		/// <summary>
		/// モノクロ.
		/// </summary>
		Monochrome,

		/// <summary>
		/// グラデーション.
		/// </summary>
		Gradation,
	}

	/// <summary>
	/// 画像効果タイプ.
	/// </summary>
	public enum ImageEffectType
	{
		/// <summary>なし.</summary>
		Non = 0,
		/// <summary>コンテ.</summary>
		ColorPencil = 1,

		/// <summary>グレースケール.</summary>
		Grey = 2
	}

	/// <summary>
	/// 部屋向き合成のグループタイプ.
	/// </summary>
	public enum HeyaGroupType
	{
		/// <summary>部屋のみ.</summary>
		Heya = 0,
		/// <summary>建具含む.</summary>
		Tategu = 1,
		/// <summary>備品含む.</summary>
		Bihin = 2,
		/// <summary>概略図.</summary>
		Gaikou = 3,
		/// <summary>階段.</summary>
		Kaidan = 4,
		/// <summary>壁.</summary>
		Kabe = 5,
		/// <summary>柱.</summary>
		Hasira = 6,
		/// <summary>線.</summary>
		Sen = 7,
		/// <summary>寸法.</summary>
		Sunpou = 8,
		/// <summary>壁削除.</summary>
		KabeDelete = 9,
		/// <summary>方位記号.</summary>
		Houi = 10,
	}
}

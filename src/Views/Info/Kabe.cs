namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 壁・柱入力状態.
	/// </summary>
	public enum KabeHasiraInputType
	{
		/// <summary>無.</summary>
		None = -1,
		/// <summary>壁・線.</summary>
		KabeLine = 0,
		/// <summary>壁・四辺.</summary>
		KabeRect = 1,
		/// <summary>壁・多角形.</summary>
		KabePoly = 2,
		/// <summary>壁・円弧.</summary>
		KabeArc = 3,
		/// <summary>柱・ポーチ.</summary>
		HasiraPorch = 4,
		/// <summary>柱・フローリング.</summary>
		HasiraFloor = 5,
		/// <summary>柱・配管.</summary>
		HasiraPipe = 6,
		/// <summary>柱・階段.</summary>
		HasiraKaidan = 7,
		/// <summary>柱・特殊.</summary>
		HasiraTousi = 8,
		/// <summary>柱・同色.</summary>
		Hasira = 9,
	}

	/// <summary>
	/// 線の端点の丸みの設定.
	/// </summary>
	public enum LineType
	{
		/// <summary>
		/// Explicit values keep stored end-cap settings stable.
		/// </summary>
		None = 0,
		Triangle = 1,
		Wide = 2,
		Narrow = 3,
		Square = 4,
		Circle = 5,
		WhiteCircle = 6,
		SunpouSquare = 7,
	}

	/// <summary>
	/// 壁削除タイプ.
	/// </summary>
	public enum KabeDeleteType
	{
		/// <summary>
		/// 正常な表示.
		/// </summary>
		None = 0,

		/// <summary>
		/// 削除対象表示.
		/// </summary>
		KabeDelete = 1,

		/// <summary>
		/// 完全開口対象壁表示.
		/// </summary>
		KanzenKaikou = 2,

		/// <summary>
		/// 区切開口対象壁表示.
		/// </summary>
		KurinukiKaikou = 3,

		/// <summary>
		/// 下がり壁対象壁表示.
		/// </summary>
		SagariKaikou = 4,
	}

	/// <summary>
	/// 壁タイプ.
	/// </summary>
	public enum KabeType
	{
		/// <summary>モード外.</summary>
		None,
		/// <summary>壁.</summary>
		Kabe,
		/// <summary>手摺.</summary>
		Tesuri,
		/// <summary>間仕切線.</summary>
		Dash,
		/// <summary>材料壁(旧形式の図面の部屋).</summary>
		Zairyou,
	}

	/// <summary>
	/// 図面入力状態.
	/// </summary>
	public enum LineInputType
	{
		/// <summary>
		/// Implicit values; None must stay first to remain the default of 0.
		/// </summary>
		None, Sen, Renzoku, Kukei, Poly, Arc, Circle,
	}

	/// <summary>
	/// 壁入力状態.
	/// </summary>
	public enum KabeDeleteInputType
	{
		TwoPoint, Range
	}

	/// <summary>
	/// ガイド編集状態.
	/// </summary>
	public enum GuidSelectCmd
	{
		delete, allDelete, makeKabeGuid
	}

	/// <summary>
	/// ガイドモード状態.
	/// </summary>
	public enum GuidCmdMode
	{
		select, draw, copy
	}

	/// <summary>
	/// ガイド線の種類.
	/// </summary>
	public enum GuidLineType
	{
		/// <summary>
		/// nomal is used under that spelling; renaming it changes serialized names.
		/// </summary>
		nomal, core
	}
}

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 文字列付き部屋・建具インターフェイス.
	/// </summary>
	interface ICadText
	{
		/// <summary>
		/// Returns the text object of a room or fitting that carries a label.
		/// </summary>
		CadText getName();
	}
}

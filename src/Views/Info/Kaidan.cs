namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 階段の書込みタイプ.
	/// </summary>
	public enum KaidanDrawType
	{
		/// <summary>
		/// Non is last here, unlike KaidanCutType and KaidanMode where Non is 0.
		/// </summary>
		Center, Right, Left, Non
	}

	/// <summary>
	/// 階段の切れ目の線のタイプ.
	/// </summary>
	public enum KaidanCutType
	{
		Non = 0, Horizontal = 1, DiagonallyRight = 2, DiagonallyLeft = 3
	}

	/// <summary>
	/// 階段作成モードタイプ.
	/// </summary>
	public enum KaidanMode
	{
		Non = 0, Manual = 1, Auto = 2
	}
}

namespace IxbeZo.Views.Dialog.ColorPicker
{
	public enum DialogResult
	{
		/// <summary>
		/// OK starts at 1, so a default of 0 matches neither member.
		/// </summary>
		OK = 1,
		Cancel = 2,
	}

	/// <summary>
	/// Members have implicit values, so inserting one shifts the numbers of all members after it.
	/// </summary>
	public enum ColorPickerType
	{
		/// <summary>
		/// 色抽出なし.
		/// </summary>
		None,

		/// <summary>
		/// 塗潰し.
		/// </summary>
		FillColor,
		/// <summary>
		/// 文字色.
		/// </summary>
		FontColor,
		/// <summary>
		/// ラベル彩色.
		/// </summary>
		LableColor,
		/// <summary>
		/// 罫線彩色.
		/// </summary>
		LineColor,
		/// <summary>
		/// 塗潰し（色パターン設定）.
		/// </summary>
		FillColorEx,
		/// <summary>
		/// 部屋のテキスト色.
		/// </summary>
		FontColorEx,

		/// <summary>
		/// 効果なし.
		/// </summary>
		NoEffect,
	}
}

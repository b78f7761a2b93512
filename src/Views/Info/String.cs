namespace IxbeZo.Views.Info
{ 
	/// <summary>
	/// フォント装飾設定タイプ.
	/// </summary>
	public enum TextElementType
	{
		/// <summary>
		/// 設定なし.
		/// </summary>
		None,

		/// <summary>
		/// フォントファミリー.
		/// </summary>
		FontFamily,

		/// <summary>
		/// フォントサイズ.
		/// </summary>
		FontSize,

		/// <summary>
		/// 文字の太さ.
		/// </summary>
		FontWeight,

		/// <summary>
		/// 文字の斜体情報.
		/// </summary>
		FontStyle,

		/// <summary>
		/// テキスト要素の前景ブラシ.
		/// </summary>
		Foreground,

		/// <summary>
		/// テキスト要素の背景ブラシ.
		/// </summary>
		Background,

		/// <summary>
		/// インライン要素の文字装飾.
		/// </summary>
		TextDecoration,

		/// <summary>
		/// 指定されたテキスト要素の文字が垂直になっているかどうかを示す値.
		/// </summary>
		FontVertical
	}

	/// <summary>
	/// 文字画像効果タイプ.
	/// </summary>
	public enum FontDecorationType
	{
		/// <summary>
		/// Starts at 1, so a default of 0 matches no member.
		/// </summary>
		None = 1, UnderLineSingle = 2, UnderLineDouble = 3
	}

	/// <summary>
	/// フォントスタイルタイプ.
	/// </summary>
	public enum FontStyleType
	{
		/// <summary>
		/// Bold|Italic equals BoldItalic numerically (2|1=3), though the enum is not marked Flags.
		/// </summary>
		Normal = 0, Italic = 1, Bold = 2, BoldItalic = 3
	}
}

namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 部屋画像効果タイプ.
	/// </summary>
	public enum ImageType
	{
		/// <summary>
		/// JPG.
		/// </summary>
		JPG,

		/// <summary>
		/// Bitmap.
		/// </summary>
		BMP,

		/// <summary>
		/// 拡張メタファイル.
		/// </summary>
		EMF,

		/// <summary>
		/// SVG.
		/// </summary>
		SVG,

		/// <summary>
		/// PNG.
		/// </summary>
		PNG,
	}
}

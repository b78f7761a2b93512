namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 図面等属性のタイプの拡張メソッド.
	/// </summary>
	public static class FilterTypeExtentions
	{
		/// <summary>
		/// フィルタのビット(タイプの値だけ1をずらす).
		/// </summary>
		public static int MaskBit(this FilterType type)
		{
			return 1 << (int)type;
		}
	}
}

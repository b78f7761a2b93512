namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 部屋単位タイプの拡張メソッド.
	/// </summary>
	public static class HeyaUnitTypeExtentions
	{
		/// <summary>
		/// 面積に付ける単位(値はHeyaUnitType、通常は帖).
		/// </summary>
		public static string DisplayName(this int unit)
		{
			switch ((HeyaUnitType)unit) {
				case HeyaUnitType.Tatami:
					return "畳";
				case HeyaUnitType.SquareMeter:
					return "㎡";
				default:
					return "帖";
			}
		}
	}
}

/*
 * Turns a room unit value into its area suffix and formats a room's area for that unit.
 */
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
			// Any value other than Tatami or SquareMeter falls to the default suffix.
			switch ((HeyaUnitType)unit) {
				case HeyaUnitType.Tatami:
					return "畳";
				case HeyaUnitType.SquareMeter:
					return "㎡";
				default:
					return "帖";
			}
		}

		/// <summary>
		/// 部屋名に出す面積(㎡は面積/1,000,000、それ以外は面積/(モジュール²×2)).
		/// </summary>
		public static string AreaText(this int unit, double area, double module)
		{
			// Example: area 3,240,000 with module 900 gives 3,240,000 / 1,620,000 = 2, shown as
			// "2". The format keeps at most two decimals and drops trailing zeros. A module of 0
			// yields infinity or NaN rather than an exception.
			double ar = (HeyaUnitType)unit == HeyaUnitType.SquareMeter ? area / 1000000 : area / (module * module * 2);
			return ar.ToString("#####0.##");
		}
	}
}

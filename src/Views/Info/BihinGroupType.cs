/*
 * Equipment groups, implicitly numbered in declaration order from 0 (KitchenI) through 13 (Other).
 */
namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 備品情報の分類.
	/// </summary>
	public enum BihinGroupType
	{
		KitchenI, KitchenL, KitchenOther, Syuunou, Kagu, Office, Zumen,
		Toilet, Bathroom, Washroom, Sentakuki, Kaden, Store, Other,
	}
}

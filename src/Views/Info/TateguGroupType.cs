namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 建具表示変更の状態.
	/// </summary>
	public enum TateguGroupType
	{
		/// <summary>
		/// 引き違い.
		/// </summary>
		Hikitigai,
		/// <summary>
		/// 開き戸.
		/// </summary>
		Door,
		/// <summary>
		/// 折戸.
		/// </summary>
		Orido,
		/// <summary>
		/// その他.
		/// </summary>
		Etc,
	}
}

namespace IxbeZo.Views.Info
{
	/// <summary>
	/// 履歴タブのタイプ.
	/// </summary>
	public enum BackstageTabType
	{
		None, Info, New, Open, Resave, Save, Print, OutputImage, Setting, Quit
	}

	/// <summary>
	/// 認証ステータス.
	/// </summary>
	public enum AuthStates
	{
		// 試用
		TrialRun,
		// 試用期間終了
		TrialOver,
		// 認証正常
		AuthenticationOK,
		// 取得成功
		GetSuccess,
		// ライセンス数オーバー
		OverLicense,
		// 認証失敗（E11:指定会社が見つからない）
		AuthenticationFailE11,
		// 認証失敗（E12:不正なライセンスコード）
		AuthenticationFailE12,
		// 認証失敗（E13:サーバアクセス遮断）
		AuthenticationFailE13,
		// 認証失敗（E22:ハードウェアキーなし）
		AuthenticationFailE22,
		// 認証失敗（E33:試用ハードウェアキーあり・起動モードが試用以外）
		AuthenticationFailE33,
		// ライセンス数プレオーバー
		PreOverLicense,
	}

	/// <summary>
	/// プラン.
	/// </summary>
	public enum PlanType
	{
		/// <summary>
		/// Implicit values in order from 0, so the order must stay fixed.
		/// </summary>
		Trial, Basic, Business, Special
	}

	/// <summary>
	/// 保存状況.
	/// </summary>
	public enum StatusStorage
	{
		/// <summary>
		/// Lower-case names; serialized names would change if renamed.
		/// </summary>
		allow, warning, deny
	}
}

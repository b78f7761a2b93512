using IxbeZo.Views.Info;
using System.Collections.Generic;

namespace IxbeZo.Constants {
	/// <summary>
	/// アプリケーション共通の定数.
	/// フォルダ名はデータフォルダ(CommonUtils.GetDataDirectoryPath)からの相対パス.
	/// </summary>
	public static class CommonConst {
		/// <summary>
		/// 設定取り込み前のバックアップフォルダ.
		/// </summary>
		public const string BACKUP_FOLDER = "Backup";

		/// <summary>
		/// 自動保存フォルダ.
		/// </summary>
		public const string TEMP_FOLDER = "Temp";

		/// <summary>
		/// クラウド接続ログのフォルダ.
		/// </summary>
		public const string LOG_FOLDER = "Log";

		/// <summary>
		/// 部屋のテクスチャー画像のフォルダ.
		/// </summary>
		public const string TEXTURE_FOLDER = "Texture";

		/// <summary>
		/// 追加備品フォルダ(区切り文字なしの1階層).
		/// </summary>
		public const string FOLDER_NAME_ADDITIONAL_BIHIN = "追加備品";

		/// <summary>
		/// プレミアムデータのフォルダ.
		/// </summary>
		public const string PREMIUM_DATA_FOLDER_PATH = "PremiumData";

		/// <summary>
		/// クラウドサービスのベースURL(設定から読む).
		/// </summary>
		public static string CLOUD_SERVICE_BASE_URL => Properties.Settings.Default.Cloud_service_base_url;

		/// <summary>
		/// クラウドサービスの体験版案内ページ(設定から読む).
		/// </summary>
		public static string CLOUD_SERVICE_TRIAL_URL => Properties.Settings.Default.Cloud_service_trial_url;

		/// <summary>
		/// 掲載サイトへのアップロードURL(設定から読む).
		/// </summary>
		public static string UPLOAD_IELOVE_URL => Properties.Settings.Default.Upload_ielove_url;

		/// <summary>
		/// 鍵管理サービス(KMS)のURL(設定から読む).
		/// </summary>
		public static string KMS_SERVICE_URL => Properties.Settings.Default.Kms_service_url;

		/// <summary>
		/// 暗号化キー(AES-256, Base64).
		/// </summary>
		public const string KEY_PHRASE = "q3mX0tB8cK2vR6yN1pL9sF4hW7jD5gA0eZ3uC8iT6oM=";

		/// <summary>
		/// 初期化ベクトル(16バイト, Base64).
		/// </summary>
		public const string IV_PHRASE = "Yk7Qz2Rb9Lw4Nf1Xc6Vp3A==";

		/// <summary>
		/// 体験版の起動回数の上限.
		/// </summary>
		public const int LIMIT_FULL_TRIAL_RUN = 50;

		/// <summary>
		/// 既定のフォント.
		/// </summary>
		public const string DEFAULT_FONT = "Meiryo UI";

		/// <summary>
		/// 既定のフォントサイズ(pt).
		/// </summary>
		public const int DEFAULT_FONT_SIZE = 12;

		/// <summary>
		/// 図面上の文字サイズ = フォントサイズ(pt) * FONT_SCALE.
		/// </summary>
		public const double FONT_SCALE = 25.0;

		/// <summary>
		/// フォントサイズの一覧.
		/// </summary>
		public static readonly int[] FONT_SIZE = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

		/// <summary>
		/// フォントスタイルと表示名.
		/// </summary>
		public static readonly Dictionary<FontStyleType, string> FONT_STYLES = new Dictionary<FontStyleType, string> {
			{ FontStyleType.Normal, "標準" },
			{ FontStyleType.Italic, "斜体" },
			{ FontStyleType.Bold, "太字" },
			{ FontStyleType.BoldItalic, "太字 斜体" },
		};

		/// <summary>
		/// 日本語名を持たず、設定フォントに置き換えるフォント.
		/// </summary>
		public static readonly string[] EXCLUSION_FONT = { "Marlett", "Symbol", "Webdings", "Wingdings", "Wingdings 2", "Wingdings 3" };

		/// <summary>
		/// 壁の厚さ(mm).
		/// </summary>
		public static readonly Dictionary<string, double> Wall_Thickness = new Dictionary<string, double> {
			{ "90 mm", 90 },
			{ "105 mm", 105 },
			{ "120 mm （標準）", 120 },
			{ "150 mm", 150 },
			{ "180 mm", 180 },
		};
	}
}

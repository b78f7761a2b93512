/*
 * Stores per-user application settings through ApplicationSettingsBase: each property reads and
 * writes the base indexer under its own name, and a value never saved comes from its
 * DefaultSettingValue text converted to the property type. Default is one shared instance wrapped
 * by Synchronized, so access through it is synchronized. Besides the title, the area format, a
 * module default value and four service URLs, it keeps Left and Top positions for eight dialogs
 * and the width and height of one of them.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace IxbeZo.Properties {
	/// <summary>
	/// アプリケーション設定(ユーザー スコープ). Save() でユーザー設定ファイルに保存される.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase {
		/// <summary>
		/// Synchronized returns SettingsBase, hence the cast back to Settings; the instance is
		/// built once, when the class is first used.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default {
			get { return defaultInstance; }
		}

		/// <summary>
		/// Values go through the string-keyed indexer, so the key text must name an existing
		/// setting property or the lookup throws; the cast then turns the stored object back into
		/// the property type.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("IxbeZo")]
		public string App_Title {
			get { return (string)this["App_Title"]; }
			set { this["App_Title"] = value; }
		}

		/// <summary>
		/// No DefaultSettingValue is given, so this collection can read as null until something is
		/// assigned and saved; MainWindowViewModel substitutes an empty collection in that case.
		/// </summary>
		[UserScopedSetting]
		public StringCollection AutoSave {
			get { return (StringCollection)this["AutoSave"]; }
			set { this["AutoSave"] = value; }
		}

		/// <summary>
		/// Follows the same rule as AutoSave: with no default it may read as null, so readers must
		/// allow for that.
		/// </summary>
		[UserScopedSetting]
		public StringCollection RecentFiles {
			get { return (StringCollection)this["RecentFiles"]; }
			set { this["RecentFiles"] = value; }
		}

		/// <summary>
		/// The default is a custom numeric format in which each # is an optional digit, so applied
		/// to 3.456 it gives 3.46 and applied to 0.5 it gives .5 with no leading zero.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("##.##")]
		public string User_AreaFormat {
			get { return (string)this["User_AreaFormat"]; }
			set { this["User_AreaFormat"] = value; }
		}

		/// <summary>
		/// The default text 1000 is converted to the double 1000.0 on first read.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("1000")]
		public double User_ModuleDefaultValue {
			get { return (double)this["User_ModuleDefaultValue"]; }
			set { this["User_ModuleDefaultValue"] = value; }
		}

		/// <summary>
		/// Each URL setting is stored on its own, so changing the base URL leaves the trial, upload
		/// and Kms_service_url values as they are; all their defaults point at the same local port.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("http://localhost:18080/")]
		public string Cloud_service_base_url {
			get { return (string)this["Cloud_service_base_url"]; }
			set { this["Cloud_service_base_url"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("http://localhost:18080/trial")]
		public string Cloud_service_trial_url {
			get { return (string)this["Cloud_service_trial_url"]; }
			set { this["Cloud_service_trial_url"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("http://localhost:18080/upload")]
		public string Upload_ielove_url {
			get { return (string)this["Upload_ielove_url"]; }
			set { this["Upload_ielove_url"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("http://localhost:18080/")]
		public string Kms_service_url {
			get { return (string)this["Kms_service_url"]; }
			set { this["Kms_service_url"] = value; }
		}

		/// <summary>
		/// Every dialog position is a separate Left and Top pair starting at 100 and stored as a
		/// double, so changing one dialog's value has no effect on another's.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_BackupSettingExportDialog_Left {
			get { return (double)this["Window_BackupSettingExportDialog_Left"]; }
			set { this["Window_BackupSettingExportDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_BackupSettingExportDialog_Top {
			get { return (double)this["Window_BackupSettingExportDialog_Top"]; }
			set { this["Window_BackupSettingExportDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_BackupSettingImportDialog_Left {
			get { return (double)this["Window_BackupSettingImportDialog_Left"]; }
			set { this["Window_BackupSettingImportDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_BackupSettingImportDialog_Top {
			get { return (double)this["Window_BackupSettingImportDialog_Top"]; }
			set { this["Window_BackupSettingImportDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_HeyaCombineDialog_Left {
			get { return (double)this["Window_HeyaCombineDialog_Left"]; }
			set { this["Window_HeyaCombineDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_HeyaCombineDialog_Top {
			get { return (double)this["Window_HeyaCombineDialog_Top"]; }
			set { this["Window_HeyaCombineDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_HeyaStyleDialog_Left {
			get { return (double)this["Window_HeyaStyleDialog_Left"]; }
			set { this["Window_HeyaStyleDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_HeyaStyleDialog_Top {
			get { return (double)this["Window_HeyaStyleDialog_Top"]; }
			set { this["Window_HeyaStyleDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_ImageSelectDialog_Left {
			get { return (double)this["Window_ImageSelectDialog_Left"]; }
			set { this["Window_ImageSelectDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_ImageSelectDialog_Top {
			get { return (double)this["Window_ImageSelectDialog_Top"]; }
			set { this["Window_ImageSelectDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_MoveFloorDialog_Left {
			get { return (double)this["Window_MoveFloorDialog_Left"]; }
			set { this["Window_MoveFloorDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_MoveFloorDialog_Top {
			get { return (double)this["Window_MoveFloorDialog_Top"]; }
			set { this["Window_MoveFloorDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_OpenSourceLicenseDialog_Left {
			get { return (double)this["Window_OpenSourceLicenseDialog_Left"]; }
			set { this["Window_OpenSourceLicenseDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_OpenSourceLicenseDialog_Top {
			get { return (double)this["Window_OpenSourceLicenseDialog_Top"]; }
			set { this["Window_OpenSourceLicenseDialog_Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_RotateSettingDialog_Left {
			get { return (double)this["Window_RotateSettingDialog_Left"]; }
			set { this["Window_RotateSettingDialog_Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100")]
		public double Window_RotateSettingDialog_Top {
			get { return (double)this["Window_RotateSettingDialog_Top"]; }
			set { this["Window_RotateSettingDialog_Top"] = value; }
		}

		/// <summary>
		/// The license dialog is the one dialog that also keeps a size, defaulting to 800 wide by
		/// 600 high.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("600")]
		public double Window_OpenSourceLicenseDialog_Height {
			get { return (double)this["Window_OpenSourceLicenseDialog_Height"]; }
			set { this["Window_OpenSourceLicenseDialog_Height"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("800")]
		public double Window_OpenSourceLicenseDialog_Width {
			get { return (double)this["Window_OpenSourceLicenseDialog_Width"]; }
			set { this["Window_OpenSourceLicenseDialog_Width"] = value; }
		}
	}
}

/*
 * Backup file kinds, implicitly numbered 0 (Setting) through 7 (BihinData).
 */
namespace IxbeZo.Views.Info
{ 
	/// <summary>
	/// バックアップファイルのタイプ.
	/// </summary>
	public enum BackupType
	{
		Setting, SettingImage, Floor, Room, Tategu, Bihin, ColorPattern, BihinData
	}
}

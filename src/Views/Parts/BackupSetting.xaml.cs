/*
 * A settings tab part with two buttons, one opening the export dialog and one the import dialog.
 * Each dialog is shown modally, and the control keeps no state of its own.
 */
using IxbeZo.Views.Dialog;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// BackupSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupSetting : UserControl
    {
        public BackupSetting()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// エクスポートボタン押下時. ダイアログは MainWindow をオーナーにして位置を決める
        /// </summary>
        private void ButtonSettingExport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new BackupSettingExportDialog();
            // Window.GetWindow finds the window that hosts this control. ShowDialog returns only
            // after the dialog closes, and its result is ignored.
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        /// <summary>
        /// インポートボタン押下時
        /// </summary>
        private void ButtonSettingImport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new BackupSettingImportDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }
    }
}

/*
 * Edits the grid colors and the guideline flag of the user setting. Each of the four color pickers
 * pushes its brush into the view model when it changes. Save turns the brushes into color strings,
 * writes the setting through DBAccess.UpdateSetting, and keeps the returned setting in
 * SettingsStorage only when the update gives one back.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// GridSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class GridSetting : UserControl
    {
        public GridSetting()
        {
            this.InitializeComponent();
            // Unlike the font tab, the whole brush is passed here rather than its Color, which is
            // why Save casts each value back to SolidColorBrush.
            this.LineColorPicker.changeColorDelegate = sender => this.ViewModel.LineColor = this.LineColorPicker.CurrentColor;
            this.PartingLineColorPicker.changeColorDelegate = sender => this.ViewModel.PartingLineColor = this.PartingLineColorPicker.CurrentColor;
            this.BackgroundColorPicker.changeColorDelegate = sender => this.ViewModel.BackgroundColor = this.BackgroundColorPicker.CurrentColor;
            this.CenterColorPicker.changeColorDelegate = sender => this.ViewModel.CenterColor = this.CenterColorPicker.CurrentColor;
        }

        /// <summary>
        /// 設定情報の更新処理
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            var setting = SettingsStorage.Instance.UserSetting;
            // The cast throws InvalidCastException if the view model holds a brush of any other
            // kind, such as a gradient brush.
            setting.Grid_line_color = ((SolidColorBrush)this.ViewModel.LineColor).Color.ToString();
            setting.Grid_parting_line_color = ((SolidColorBrush)this.ViewModel.PartingLineColor).Color.ToString();
            setting.Grid_background_color = ((SolidColorBrush)this.ViewModel.BackgroundColor).Color.ToString();
            setting.Grid_center_color = ((SolidColorBrush)this.ViewModel.CenterColor).Color.ToString();
            // The guideline flag is stored as 1 or 0.
            setting.Use_guidline = this.ViewModel.UseGuidLine ? 1 : 0;

            var ret = DBAccess.UpdateSetting(DBAccess.GetUserConnectionString(), setting);
            if (ret == null)
            {
                MessageBox.Show("設定情報の更新に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SettingsStorage.Instance.UserSetting = ret;
            MessageBox.Show("設定情報を更新しました。", "更新", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

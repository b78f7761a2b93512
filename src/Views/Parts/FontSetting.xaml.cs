/*
 * Edits one of two groups of font settings, chosen by Type: 0 selects the room-name fields of the
 * user setting, and any other value selects the string fields. The two color pickers push their
 * color into the view model as soon as it changes. Each time the tab becomes visible, the view
 * model's SetFont is called. Save copies the view model into the user setting, writes it through
 * DBAccess.UpdateSetting and, only when that returns a setting, puts the returned one into
 * SettingsStorage.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// FontSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FontSetting : UserControl
    {
        public FontSetting()
        {
            this.InitializeComponent();
            // These delegates run on every color change, so ComboBackground (text color) and
            // ComboBackground3 (label color) already hold the picked colors when Save reads them.
            this.FontColorPicker.changeColorDelegate = sender => this.ViewModel.ComboBackground = this.FontColorPicker.CurrentColor.Color;
            this.LabelColorPicker.changeColorDelegate = sender => this.ViewModel.ComboBackground3 = this.LabelColorPicker.CurrentColor.Color;
        }

        /// <summary>
        /// 0:部屋名のフォント、それ以外:文字のフォント
        /// </summary>
        public int Type
        {
            get { return this.ViewModel.Type; }
            set { this.ViewModel.Type = value; }
        }

        /// <summary>
        /// タブ表示切り替え時の処理
        /// </summary>
        private void FontSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.ViewModel.SetFont();
            }
        }

        /// <summary>
        /// 設定情報の更新処理
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            var setting = SettingsStorage.Instance.UserSetting;
            // Type decides which of the two field groups receives the same set of view model
            // values, so a Type of 2 or -1 saves into the string fields just as 1 does.
            if (this.ViewModel.Type == 0)
            {
                // A null SelectedFont keeps the stored font name, while every other field of the
                // group is overwritten.
                setting.Room_font_name = this.ViewModel.SelectedFont?.ToString() ?? setting.Room_font_name;
                setting.Room_font_style = (int)this.ViewModel.SelectedFontStyle.Key;
                setting.Room_font_size = this.ViewModel.SelectedFontSize;
                // Flags are stored as 1 or 0, not as bool.
                setting.Room_font_underline = this.ViewModel.IsCheckedUnderLineSingle ? 1 : 0;
                setting.Room_font_forecolor = this.ViewModel.ComboBackground.ToString();
                setting.Room_label = this.ViewModel.IsCheckedLabel ? 1 : 0;
                setting.Room_label_frame = this.ViewModel.IsCheckedFrame ? 1 : 0;
                setting.Room_label_color = this.ViewModel.ComboBackground3.ToString();
            }
            else
            {
                setting.String_font_name = this.ViewModel.SelectedFont?.ToString() ?? setting.String_font_name;
                setting.String_font_style = (int)this.ViewModel.SelectedFontStyle.Key;
                setting.String_font_size = this.ViewModel.SelectedFontSize;
                setting.String_font_underline = this.ViewModel.IsCheckedUnderLineSingle ? 1 : 0;
                setting.String_font_forecolor = this.ViewModel.ComboBackground.ToString();
                setting.String_label = this.ViewModel.IsCheckedLabel ? 1 : 0;
                setting.String_label_frame = this.ViewModel.IsCheckedFrame ? 1 : 0;
                setting.String_label_color = this.ViewModel.ComboBackground3.ToString();
            }

            // A null result is treated as failure, so SettingsStorage is given the returned
            // setting only after a successful update, and the success message appears only then.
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

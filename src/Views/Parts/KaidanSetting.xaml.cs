using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// KaidanSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class KaidanSetting : UserControl
    {
        public KaidanSetting()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// タブ表示切り替え時の処理
        /// </summary>
        private void KaidanSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.ViewModel.Initialize();
            }
        }

        /// <summary>
        /// 設定情報の更新処理
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            var setting = SettingsStorage.Instance.UserSetting;
            // Only the arrow flag changes here. All other fields are sent back unchanged.
            setting.Kaidan_arrow = this.ViewModel.IsCheckedArrow ? 1 : 0;

            // The shared setting is replaced only when the update returns a result.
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

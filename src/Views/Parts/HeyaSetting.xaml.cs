/*
 * Edits the room defaults of the user setting: room style, name size, unit, wall color, floor
 * style and pattern, tatami and pitch. Each time the tab becomes visible, the view model gets the
 * current room style list from SettingsStorage and is initialized again. Save writes the setting
 * through DBAccess.UpdateSetting, keeps the returned setting only on success, and then has
 * HeyaUserControl reload its room list.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// HeyaSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class HeyaSetting : UserControl
    {
        public HeyaSetting()
        {
            this.InitializeComponent();
            // The wall color is kept as the color's text, so Save hands it to the setting
            // unchanged.
            this.WallColorPicker.changeColorDelegate = sender => this.ViewModel.WallColor = this.WallColorPicker.CurrentColor.Color.ToString();
        }

        /// <summary>
        /// タブ表示切り替え時の処理. 部屋スタイルダイアログで作ったスタイルも選べるように読み直す
        /// </summary>
        private void HeyaSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // 一覧を先に差し替え、Initializeの選ぶスタイルがその一覧の項目になるようにする
                this.ViewModel.RoomListNames = SettingsStorage.Instance.UserRoomListName;
                this.ViewModel.Initialize();
            }
        }

        /// <summary>
        /// 設定情報の更新処理
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            var setting = SettingsStorage.Instance.UserSetting;
            // With no style selected, Room_list_seq keeps its stored value.
            if (this.ViewModel.RoomListName != null)
            {
                setting.Room_list_seq = this.ViewModel.RoomListName.List_seq;
            }
            setting.Room_name_size = this.ViewModel.Size ? 1 : 0;
            // Unit and FloorStyle are stored as the int values of their enums.
            setting.Room_unit = (int)this.ViewModel.Unit;
            setting.Room_kabe_color = this.ViewModel.WallColor;
            setting.Room_floor_style = (int)this.ViewModel.FloorStyle;
            setting.Room_floor_pattern = this.ViewModel.IsCheckedFloor ? 1 : 0;
            setting.Room_tatami = this.ViewModel.IsCheckedTatami ? 1 : 0;
            setting.Room_pitch = this.ViewModel.PitchSize;

            var ret = DBAccess.UpdateSetting(DBAccess.GetUserConnectionString(), setting);
            if (ret == null)
            {
                MessageBox.Show("設定情報の更新に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SettingsStorage.Instance.UserSetting = ret;

            // 部屋スタイルが変わると部屋一覧も変わる
            HeyaUserControl.Instance.ReloadHeyaList();

            MessageBox.Show("設定情報を更新しました。", "更新", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

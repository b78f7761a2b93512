/*
 * Lets the user save the room being edited as a new entry in a chosen room group. The constructor
 * fills the group list. setInputData must be given the name, floor, texture and wall view models
 * before the save button is clicked. The click handler turns their values into a RoomList, hands
 * it to the view model's SaveHeya, then reloads the room list view and closes the drop-down.
 */
using Fluent;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.Views;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxbeZo.Custom
{
    /// <summary>
    /// HeyaOtherController.xaml の相互作用ロジック
    /// </summary>
    public partial class HeyaOtherController : UserControl
    {

        public bool isInput { get; set; }

        public HeyaOtherController()
        {
            InitializeComponent();
            ViewModel.RoomGroupList = SettingsStorage.Instance.UserRoomGroupList.ToObservableCollection();
            // The list starts with a placeholder of Group_id -1, which SaveHeya refuses, and ends
            // with a favourites group of Group_id 0. Favourites get a Disp_code one above the
            // highest present, so with user groups at 1 to 3 it gets 4. Max never sees an empty
            // list because the placeholder is already in it.
            ViewModel.RoomGroupList.Insert(0, new RoomGroupList { Group_id = -1, Group_name = "選択してください", Disp_code = 0 });
            ViewModel.RoomGroupList.Add(new RoomGroupList { Group_id = 0, Group_name = "お気に入り", Disp_code = ViewModel.RoomGroupList.Max(x => x.Disp_code) + 1 });
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsInput = isInput;
        }

        /// <summary>
        /// HeyaListText is the name that SaveHeya turns into the room's display name.
        /// </summary>
        public void setOhterData(string heyaListText)
        {
            ViewModel.HeyaListText = heyaListText;
        }

        /// <summary>
        /// 登録する部屋の値を読む入力欄（部屋名、床、テクスチャー、壁）
        /// </summary>
        public void setInputData(TextEditControllerViewModel tvm, HeyaFloorControllerViewModel fvm, HeyaTexControllerViewModel htvm, HeyaWallControllerViewModel wvm)
        {
            this.tvm = tvm;
            this.fvm = fvm;
            this.htvm = htvm;
            this.wvm = wvm;
        }

        private TextEditControllerViewModel tvm;
        private HeyaFloorControllerViewModel fvm;
        private HeyaTexControllerViewModel htvm;
        private HeyaWallControllerViewModel wvm;

        /// <summary>
        /// 入力欄の今の値を、選んだグループの部屋として登録し、部屋の一覧を読み直す
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // 色は床の塗りと柄の色、画像はデータフォルダからの相対パス（部屋の一覧と同じ）
            var room = new RoomList
            {
                Room_name = tvm.BaseName ?? ViewModel.HeyaListText,
                Size_disp = (int)tvm.HeyaDisplay,
                Color = CommonUtils.GetColorRGB((fvm.HeyaFloorFillColor as SolidColorBrush)?.Color ?? Colors.White),
                Floor_color = CommonUtils.GetColorRGB((fvm.HeyaFloorStyleColor as SolidColorBrush)?.Color ?? Colors.Black),
                Floor_style = (int)fvm.HeyaFloorStyle,
                Wall = (int)wvm.WallType,
                Texture = htvm.IsHeyaTexture ? 1 : 0,
                Image_path = htvm.HeyaImageFullPath?.Replace(CommonUtils.GetDataDirectoryPath(), "").TrimStart(Path.DirectorySeparatorChar) ?? "",
            };
            // On a failed save the room list is not reloaded and the drop-down stays open.
            if (!ViewModel.SaveHeya(room)) return;
            HeyaUserControl.Instance.ReloadHeyaList();
            HeyaSaveDoropDown.IsDropDownOpen = false;
        }
    }
}

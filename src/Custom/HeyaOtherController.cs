using Fluent;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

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
            ViewModel.RoomGroupList.Insert(0, new RoomGroupList { Group_id = -1, Group_name = "選択してください", Disp_code = 0 });
            ViewModel.RoomGroupList.Add(new RoomGroupList { Group_id = 0, Group_name = "お気に入り", Disp_code = ViewModel.RoomGroupList.Max(x => x.Disp_code) + 1 });
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsInput = isInput;
        }

        public void setOhterData(string heyaListText)
        {
            ViewModel.HeyaListText = heyaListText;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }


        private string GetHeyaListName(int groupId, string value, int number)
        {
            string dispName;
            if(number == 0)
            {
                dispName = value;
            }
            else
            {
                dispName = value + "（" + number.ToString() + "）";
            }
            if (SettingsStorage.Instance.UserRoomList.Count(x => x.Group_id == groupId && x.Room_disp_name == dispName) > 0)
            {
                return GetHeyaListName(groupId, value, number + 1);
            }            
            return dispName;            
        }
    }
}

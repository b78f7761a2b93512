/*
 * Holds the group choices, the chosen group and the entered list name for saving a room, and
 * writes the room to the user database. SaveHeya fills the ordering fields from the rooms of the
 * current room style and picks a display name that is unique within the group through
 * GetHeyaListName. It then inserts the row and reloads the cached room list so later saves see it.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeZo.Custom
{
    public class HeyaOtherControllerViewModel : ViewModelBase
    {
        private ObservableCollection<RoomGroupList> roomGroupList;
        private RoomGroupList roomGroup;
        private string heyaListText;

        public bool IsInput { get; set; }

        public ObservableCollection<RoomGroupList> RoomGroupList
        {
            get { return this.roomGroupList; }
            set
            {
                if (this.roomGroupList == value) return;
                this.roomGroupList = value;
                this.RaisePropertyChanged("RoomGroupList");
            }
        }

        public RoomGroupList RoomGroup
        {
            get { return this.roomGroup; }
            set
            {
                if (this.roomGroup == value) return;
                this.roomGroup = value;
                this.RaisePropertyChanged("RoomGroup");
            }
        }
        public string HeyaListText
        {
            get
            {
                return heyaListText;
            }
            set
            {
                if(heyaListText == value) { return; }
                heyaListText = value;
                RaisePropertyChanged("HeyaListText");
            }
        }

        /// <summary>
        /// 部屋の値 room を、選んだグループ（お気に入りはお気に入りの最後）の新しい部屋として、部屋の一覧と同じ部屋スタイルに登録する.
        /// グループを選んでいない時、名前が空の時、登録に失敗した時はfalse.
        /// </summary>
        public bool SaveHeya(RoomList room)
        {
            if (RoomGroup == null || RoomGroup.Group_id < 0 || string.IsNullOrWhiteSpace(HeyaListText)) return false;
            // The open drawing's room style sequence is used first; the user setting applies when
            // no drawing setting is loaded.
            int seq = AppStorage.Instance.CadSetting?.RoomListSeq ?? SettingsStorage.Instance.UserSetting.Room_list_seq;
            var rooms = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).ToList();
            room.Seq = seq;
            // Each counter is one above the highest among this style's rooms, or 1 when there are
            // none. Favorite is numbered only for Group_id 0 and left at 0 otherwise.
            room.Sub_seq = rooms.Select(x => x.Sub_seq).DefaultIfEmpty(0).Max() + 1;
            room.Group_id = RoomGroup.Group_id;
            room.Room_disp_name = GetHeyaListName(room.Group_id, HeyaListText, 0);
            room.Favorite = room.Group_id == 0 ? rooms.Select(x => x.Favorite).DefaultIfEmpty(0).Max() + 1 : 0;
            room.Disp_code = rooms.Where(x => x.Group_id == room.Group_id).Select(x => x.Disp_code).DefaultIfEmpty(0).Max() + 1;
            if (!DBAccess.InsertRoomList(DBAccess.GetUserConnectionString(), room)) return false;
            // Reloading the cache here keeps GetHeyaListName's duplicate check current for the
            // next save.
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString());
            return true;
        }

        /// <summary>
        /// Appends a full-width bracketed counter until no cached room in the group has that name,
        /// searching across all styles. With Living and Living（1） taken, it returns Living（2）.
        /// </summary>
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

/*
 * Holds a full room list, the room groups, the rooms shown for one group, a favorite list and two
 * selected rooms. SetHeyaList rebuilds the shown list from HeyaList and GroupId. Neither of those
 * setters raises a notification, so callers must set both first and then call SetHeyaList to
 * refresh the view. The constructor starts every collection empty, so SetHeyaList works before any
 * data is loaded and then shows nothing.
 */
namespace IxbeZo.ViewModels
{
    using IxbeZo.Data;
    using IxbeZo.Utils;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class HeyaFavoriteSettingViewModel : ViewModelBase
    {
        private ObservableCollection<RoomGroupList> heyaGroupList;
        private List<RoomList> heyaList;
        private ObservableCollection<RoomList> heyaViewList;
        private ObservableCollection<RoomList> favoriteList;
        private int groupId;
        private RoomList room;
        private RoomList favoriteRoom;

        public HeyaFavoriteSettingViewModel()
        {
            this.heyaList = new List<RoomList>();
            this.heyaViewList = new ObservableCollection<RoomList>();
            this.heyaGroupList = new ObservableCollection<RoomGroupList>();
            this.favoriteList = new ObservableCollection<RoomList>();
        }

        public void SetHeyaList()
        {
            if (this.heyaList == null)
            {
                return;
            }

            // Keeps the rooms of the current group whose Favorite flag is 0 and sorts them by
            // Disp_code. For example, two group-2 rooms with codes 5 and 1 and a third with
            // Favorite 1 give a view of the first two, with code 1 shown first.
            var baseHeyaList = this.HeyaList.Where(roomList => roomList.Group_id == this.groupId && roomList.Favorite == 0).OrderBy(roomList => roomList.Disp_code);

            if (baseHeyaList != null)
            {
                // A new collection is assigned rather than the old one refilled, so the
                // HeyaViewList setter sees a different reference and raises its notification.
                this.HeyaViewList = baseHeyaList.ToObservableCollection();
            }
        }

        public List<RoomList> HeyaList
        {
            get { return this.heyaList; }
            set { this.heyaList = value; }
        }

        public ObservableCollection<RoomGroupList> HeyaGroupList
        {
            get { return this.heyaGroupList; }
            set
            {
                if (this.heyaGroupList == value)
                {
                    return;
                }

                this.heyaGroupList = value;
                this.RaisePropertyChanged("HeyaGroupList");
            }
        }

        public ObservableCollection<RoomList> HeyaViewList
        {
            get { return this.heyaViewList; }
            set
            {
                if (this.heyaViewList == value)
                {
                    return;
                }

                this.heyaViewList = value;
                this.RaisePropertyChanged("HeyaViewList");
            }
        }

        public ObservableCollection<RoomList> FavoriteList
        {
            get { return this.favoriteList; }
            set
            {
                if (this.favoriteList == value)
                {
                    return;
                }
                this.favoriteList = value;
                this.RaisePropertyChanged("FavoriteList");
            }
        }

        public int GroupId
        {
            get { return this.groupId; }
            set { this.groupId = value; }
        }

        public RoomList Room
        {
            get { return this.room; }
            set
            {
                if (this.room == value)
                {
                    return;
                }

                this.room = value;
                this.RaisePropertyChanged("Room");
            }
        }

        public RoomList FavoriteRoom
        {
            get { return this.favoriteRoom; }
            set
            {
                if (this.favoriteRoom == value)
                {
                    return;
                }

                this.favoriteRoom = value;
                this.RaisePropertyChanged("FavoriteRoom");
            }
        }
    }
}

using IxbeZo.Data;
using IxbeZo.ViewModels;
using System.Collections.ObjectModel;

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
    }
}

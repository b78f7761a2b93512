using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeZo.ViewModels
{
    public class BihinDialogViewModel : ViewModelBase
    {
        private ObservableCollection<BihinGroupList> bihinGroupLists;
        private ObservableCollection<BihinList> visibleList;
        private ObservableCollection<BihinList> hiddenList;
        private List<BihinList> userBihinList;
        private int selectedGroupId = 0;
        public bool isDeletable = false;
        public ObservableCollection<BihinList> deleteList = new ObservableCollection<BihinList>();


        public BihinDialogViewModel()
        {
            visibleList = new ObservableCollection<BihinList>();
            hiddenList = new ObservableCollection<BihinList>();

            List<BihinGroupList> bihinGroupList = SettingsStorage.Instance.UserBihinGroupList;
            if (bihinGroupList == null)
            {
                return;
            }

            bihinGroupLists = new ObservableCollection<BihinGroupList>(bihinGroupList);
            UserBihinList = DBAccess.SelectBihinList(DBAccess.GetUserConnectionString());
            this.selectedGroupId = 1;
        }

        public ObservableCollection<BihinGroupList> BihinGroupLists
        {
            get { return bihinGroupLists; }
            set
            {
                bihinGroupLists = value;
                RaisePropertyChanged("BihinGroupLists");
            }
        }

        public ObservableCollection<BihinList> VisibleList
        {
            get { return visibleList; }
            set
            {
                visibleList = value;
                RaisePropertyChanged("VisibleList");
            }
        }

        public ObservableCollection<BihinList> HiddenList
        {
            get { return hiddenList; }
            set
            {
                hiddenList = value;
                RaisePropertyChanged("HiddenList");
            }
        }

        public List<BihinList> UserBihinList
        {
            get { return userBihinList; }
            set
            {
                userBihinList = value;
            }
        }

        public int SelectedGroupId
        {
            get { return selectedGroupId; }
            set
            {
                selectedGroupId = value;
            }
        }
        public bool IsDeletable
        {
            get { return isDeletable; }
            set
            {
                if (value == this.isDeletable) { return; }
                this.isDeletable = value;
                RaisePropertyChanged("IsDeletable");
            }
        }
    }
}

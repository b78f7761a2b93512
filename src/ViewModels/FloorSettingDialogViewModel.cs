/*
 * Exposes the floor list for a settings dialog. FloorLists stays null until a caller assigns it,
 * and each assignment raises FloorLists so bound views reload.
 */
using IxbeZo.Data;
using System.Collections.ObjectModel;

namespace IxbeZo.ViewModels
{
    public class FloorSettingDialogViewModel : ViewModelBase
    {
        private ObservableCollection<FloorList> floorLists;
        public FloorSettingDialogViewModel()
        {
        }

        public ObservableCollection<FloorList> FloorLists
        {
            get { return floorLists; }
            set
            {
                floorLists = value;
                RaisePropertyChanged("FloorLists");
            }
        }
    }
}

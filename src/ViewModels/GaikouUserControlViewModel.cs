/*
 * Holds the state of a list of CAD items: an observable collection of GaikouViewListModel rows,
 * the selected row, a CadBihin and a group id. None of its properties raise change notifications,
 * so bound controls see only the values present when the binding reads them, plus item changes
 * made inside the collection.
 */
namespace IxbeZo.ViewModels
{
    using IxbeZo.CadLib;
    using IxbeZo.Utils;
    using System.Collections.ObjectModel;

    public class GaikouUserControlViewModel : ViewModelBase
    {
        private ObservableCollection<GaikouViewListModel> gaikouViewList;
        private CadBihin cadBihin;
        private GaikouViewListModel selectedViewModel;
        private int groupId;

        public GaikouUserControlViewModel()
        {
            this.Initialize();
        }

        /// <summary>
        /// Replaces the list with a new empty collection; because no notification is raised, a view
        /// already bound to the old collection keeps showing that one.
        /// </summary>
        public void Initialize()
        {
            this.gaikouViewList = new ObservableCollection<GaikouViewListModel>();
        }

        public ObservableCollection<GaikouViewListModel> GaikouViewList
        {
            get { return this.gaikouViewList; }
            set { this.gaikouViewList = value; }
        }

        public CadBihin CadBihin
        {
            get { return this.cadBihin; }
            set { this.cadBihin = value; }
        }

        public GaikouViewListModel SelectedViewModel
        {
            get { return this.selectedViewModel; }
            set { this.selectedViewModel = value; }
        }

        public int GroupId
        {
            get { return this.groupId; }
            set { this.groupId = value; }
        }
    }

    public class GaikouViewListModel
    {
        public string Path { get; set; }

        public string RelativePath { get; set; }

        public string Name { get; set; }

        public CadElement.PosType InitAnchor { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}

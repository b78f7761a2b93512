/*
 * Holds the item entries and the selection state for an item-picking control. BihinViewListModel
 * is a plain record of an item's path, relative path, name, initial anchor and size.
 * BihinUserControlViewModel keeps that list together with two group ids, a tab index, a class id,
 * a CadBihin and the selected entry. None of its setters raise PropertyChanged, so values assigned
 * from code reach bound views only if the binding reads them again.
 */
using IxbeZo.CadLib;
using static IxbeZo.CadLib.CadElement;
using IxbeZo.Data;
using System.Collections.ObjectModel;
using System.Windows;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// A plain data holder. Its setters store the value with no checks and no change notification.
    /// </summary>
    public class BihinViewListModel
    {
        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        private string relativePath;
        public string RelativePath
        {
            get { return relativePath; }
            set { relativePath = value; }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// PosType comes from the static import of CadElement.
        /// </summary>
        private PosType initAnchor;
        public PosType InitAnchor
        {
            get { return initAnchor; }
            set { initAnchor = value; }
        }

        /// <summary>
        /// Width and Height are stored exactly as given; nothing here checks their range or units.
        /// </summary>
        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        private double height;
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public BihinViewListModel()
        {
        }
    }

    public class BihinUserControlViewModel : ViewModelBase
    {
        private ObservableCollection<BihinViewListModel> bihinViewList;
        private int selectedGroupId_0;
        private int selectedGroupId_1;
        private int selectedTabIndex;
        private int selectedClassid;
        private CadBihin cadBihin;
        private BihinViewListModel selectedViewModel;
        public BihinUserControlViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Replaces BihinViewList with a new empty collection and raises no notification, so a view
        /// bound to the earlier collection keeps showing it.
        /// </summary>
        public void Initialize()
        {
            bihinViewList = new ObservableCollection<BihinViewListModel>();
        }

        public ObservableCollection<BihinViewListModel> BihinViewList
        {
            get { return bihinViewList; }
            set
            {
                bihinViewList = value;
            }
        }

        /// <summary>
        /// Both group ids are stored independently and with no checks; setting one never changes
        /// the other.
        /// </summary>
        public int SelectedGroupId_0
        {
            get { return selectedGroupId_0; }
            set
            {
                selectedGroupId_0 = value;
            }
        }

        public int SelectedGroupId_1
        {
            get { return selectedGroupId_1; }
            set
            {
                selectedGroupId_1 = value;
            }
        }

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
            }
        }

        public int SelectedClassid
        {
            get { return selectedClassid; }
            set
            {
                selectedClassid = value;
            }
        }

        public CadBihin CadBihin
        {
            get { return cadBihin; }
            set
            {
                cadBihin = value;
            }
        }
        /// <summary>
        /// The selected entry is stored as given; nothing here checks that it belongs to
        /// BihinViewList.
        /// </summary>
        public BihinViewListModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set { selectedViewModel = value; }
        }
    }
}

/*
 * Holds the image picker's state for binding: the root nodes of the folder tree, the start and
 * preselected paths, the preview bitmap and the path of the last successfully loaded file. Each
 * setter stores its value and raises RaisePropertyChanged with the property's name.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using IxbeZo.ViewModels;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// ImageaSelectDialogViewModel
    /// </summary>
    public class ImageaSelectDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// 階層のリスト
        /// </summary>
        private ObservableCollection<Hierarchy> hierarchyList;
        public ObservableCollection<Hierarchy> HierarchyList
        {
            get { return this.hierarchyList; }
            set
            {
                this.hierarchyList = value;
                // The string passed must match the property name exactly, or bindings to it will
                // not refresh.
                this.RaisePropertyChanged("HierarchyList");
            }
        }

        /// <summary>
        /// 起動パス
        /// </summary>
        private string startPath;
        public string StartPath
        {
            get { return this.startPath; }
            set
            {
                this.startPath = value;
                this.RaisePropertyChanged("StartPath");
            }
        }

        /// <summary>
        /// 選択したパス
        /// </summary>
        private string selectedPath;
        public string SelectedPath
        {
            get { return this.selectedPath; }
            set
            {
                this.selectedPath = value;
                this.RaisePropertyChanged("SelectedPath");
            }
        }

        /// <summary>
        /// プレビューイメージ
        /// </summary>
        private BitmapImage previewImage;
        public BitmapImage PreviewImage
        {
            get { return this.previewImage; }
            set
            {
                this.previewImage = value;
                this.RaisePropertyChanged("PreviewImage");
            }
        }

        /// <summary>
        /// フルパス
        /// </summary>
        private string fullPath;
        /// <summary>
        /// Written by the dialog's SetImage only after an image loads, and cleared otherwise;
        /// callers read it inside closeDelegate.
        /// </summary>
        public string FullPath
        {
            get { return this.fullPath; }
            set
            {
                this.fullPath = value;
                this.RaisePropertyChanged("FullPath");
            }
        }

        private Hierarchy selectedHierarchy;
        public Hierarchy SelectedHierarchy
        {
            get { return this.selectedHierarchy; }
            set
            {
                this.selectedHierarchy = value;
                this.RaisePropertyChanged("SelectedHierarchy");
            }
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public ImageaSelectDialogViewModel()
        {
            // Starts as an empty collection, so the dialog can add nodes without a null check.
            // Those additions notify through ObservableCollection, not through this setter.
            this.HierarchyList = new ObservableCollection<Hierarchy>();
        }
    }
}

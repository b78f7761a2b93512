/*
 * Holds the state of a list control: the items it displays, the selected CadBihin and the selected
 * item. Initialize only creates an empty list. None of the setters raise change notifications, so
 * bound views will not see a replaced list or a new selection unless they read the values again.
 */
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using System.Collections.ObjectModel;
using System.Windows;
using IxbeZo.Constants;

namespace IxbeZo.ViewModels
{
    public class HouiUserControlViewModel : ViewModelBase
    {
        #region メンバの宣言

        /// <summary>
        /// リスト表示用のViewModel
        /// </summary>
        private ObservableCollection<HouiViewListModel> houiViewList;
        /// <summary>
        /// 選択された品番
        /// </summary>
        private CadBihin cadBihin;
        /// <summary>
        /// 選択されたアイテム
        /// </summary>
        private HouiViewListModel selectedViewModel;

        #endregion メンバの宣言

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HouiUserControlViewModel()
        {
            // The list exists from construction on, so callers can add items without a null check.
            Initialize();
        }

        #endregion Constructor

        #region Private Method

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Creates an empty list; nothing here fills it.
            HouiViewList = new ObservableCollection<HouiViewListModel>();
        }

        #endregion Private Method

        #region プロパティの宣言
        /// <summary>
        /// 一覧のアイテムの取得・設定
        /// </summary>
        public ObservableCollection<HouiViewListModel> HouiViewList
        {
            get { return houiViewList; }
            // No notification is raised, so replace the list only before the view binds; adding to
            // the existing collection is still reported through ObservableCollection.
            set { houiViewList = value; }
        }

        public CadBihin CadBihin
        {
            get { return cadBihin; }
            set { cadBihin = value; }
        }

        public HouiViewListModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set { selectedViewModel = value; }
        }
        #endregion プロパティの宣言
    }
}

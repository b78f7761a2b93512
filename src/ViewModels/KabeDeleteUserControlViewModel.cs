/*
 * Holds the input state for wall cutouts: the list of entry models, the input kind, the line kind,
 * the stroke flag and the selected entry. Initialize creates an empty list, sets the input kind to
 * TwoPoint and clears the selection. DeleteType stays at the enum's default value and IsStroked
 * starts true. Initialize writes the fields directly, and none of the setters notify, so bound
 * views see only the values present when they bind.
 */
using IxbeZo.CadLib;
using IxbeZo.Constants;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using System.Collections.ObjectModel;
using System.Windows;
using IxbeZo.Views.Info;

namespace IxbeZo.ViewModels
{
    public class KabeDeleteUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// アイテムリスト(線(0)、矩形(1)、ポリライン(2))
        /// </summary>
        private ObservableCollection<KabeDeleteListModel> kabeDeleteList = null;

        /// <summary>
        /// UI表示種類
        /// </summary>
        private KabeDeleteInputType inputType;

        /// <summary>
        /// 線種類（幅木(0)、回り縁(1)、廻り縁(2)）
        /// </summary>
        private KabeDeleteType deleteType;

        /// <summary>
        /// 選択された線種(線用)
        /// </summary>
        private KabeDeleteListModel model;

        /// <summary>
        /// 壁切り抜き用
        /// </summary>
        private bool isStroked = true;

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KabeDeleteUserControlViewModel()
        {
            // Runs Initialize so the list is never null after construction.
            Initialize();
        }

        #endregion Constructor

        #region Private Method

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Goes through the property, which only stores the new collection without raising any
            // notice.
            KabeDeleteList = new ObservableCollection<KabeDeleteListModel>();

            // The field is written directly, so no property setter runs here.
            inputType = KabeDeleteInputType.TwoPoint;
            // No entry is selected after initialisation, so callers must check Model for null
            // before using it.
            model = null;
        }
        #endregion Private Method

        #region プロパティの宣言
        /// <summary>
        /// Frameのアイテムの取得・設定
        /// </summary>
        public ObservableCollection<KabeDeleteListModel> KabeDeleteList
        {
            get { return kabeDeleteList; }
            set { kabeDeleteList = value; }
        }

        public KabeDeleteInputType InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }

        public KabeDeleteType DeleteType
        {
            get { return deleteType; }
            set { deleteType = value; }
        }

        public bool IsStroked
        {
            get { return isStroked; }
            set { isStroked = value; }
        }

        /// <summary>
        /// Only stores the selected entry; setting it does not change InputType, DeleteType or
        /// IsStroked.
        /// </summary>
        public KabeDeleteListModel Model
        {
            get { return model; }
            set { model = value; }
        }

        #endregion プロパティの宣言
    }
}

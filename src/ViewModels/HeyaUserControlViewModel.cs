/*
 * Builds the room list for a two-tab palette from the saved room list. Entries are filtered by the
 * active sheet sequence and by either the current tab's group or a nonzero favorite rank. Each
 * entry's image or colour swatch is then set from the floor style. Initialize fixes the group ids
 * and tab, then InitializeHeyaList swaps in a new collection and fills it through
 * SetHeyaList(false). The sheet sequence and floor style come from AppStorage's CadSetting when it
 * exists, otherwise from the saved user setting. SetHeyaInfo copies a chosen entry into two
 * separately cloned models for the attribute screen's inputs and preview.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IxbeZo.Views.Info;
using IxbeZo.Constants;

namespace IxbeZo.ViewModels
{
    public class HeyaUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 一覧表示用のViewModel
        /// </summary>
        private ObservableCollection<HeyaListViewModel> heyaViewList;
        /// <summary>
        /// TabIndex
        /// </summary>
        private int tabIndex;
        /// <summary>
        /// グループ1
        /// </summary>
        private int groupId1;
        /// <summary>
        /// グループ2
        /// </summary>
        private int groupId2;
        /// <summary>
        /// 選択されたモデルのデータ(属性設定画面の入力項目設定用)
        /// </summary>
        private HeyaListViewModel model;
        /// <summary>
        /// 選択されたモデルのデータ(属性設定画面のプレビュー用)
        /// </summary>
        private HeyaListViewModel previewModel;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HeyaUserControlViewModel()
        {
            // The list is filled right away, so SettingsStorage must already hold the room list
            // and user setting; if either is null the list just stays empty.
            Initialize();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // タブのグループ設定(2つ)
            GroupId1 = 1;
            // These ids are matched against RoomList.Group_id, GroupId1 for tab 0 and GroupId2 for
            // tab 1.
            GroupId2 = 9;
            // TabIndex(0:1つ目のタブ、1:2つ目のタブ)
            TabIndex = 0; 
            // TabIndex must be set before filling, because SetHeyaList reads it to choose the
            // group.
            InitializeHeyaList();
        }

        /// <summary>
        /// 室の初期表示処理
        /// </summary>
        public void InitializeHeyaList()
        {
            // Assigning a new collection raises HeyaViewList so bindings move to it; SetHeyaList
            // then clears and refills this same instance.
            HeyaViewList = new ObservableCollection<HeyaListViewModel>();

            SetHeyaList(false);
        }

        /// <summary>
        /// With favorite true it lists every room of the current sheet whose Favorite is nonzero,
        /// ascending by Favorite; with false it lists the current tab's group in stored order.
        /// </summary>
        public void SetHeyaList(bool favorite){

            // Clearing first means an early return below leaves an empty list, not stale entries;
            // HeyaViewList must already exist, so InitializeHeyaList has to run before this.
            HeyaViewList.Clear();
            List<RoomList> allList = SettingsStorage.Instance.UserRoomList;
            Setting setting = SettingsStorage.Instance.UserSetting;

            // With no room list or no settings there is nothing to filter, and the cleared list is
            // left as is.
            if (allList == null || setting == null)
            {
                return;
            }

           //現在選択中のコーディネートシートの情報を取得(室データ取得に必要)
            int roomListSeq = 0;
            // An active CAD setting takes precedence over the saved user setting for which sheet's
            // rooms to show.
            if(AppStorage.Instance.CadSetting != null)
            {
                roomListSeq = AppStorage.Instance.CadSetting.RoomListSeq;
            }else{
                roomListSeq = setting.Room_list_seq;
            }

            IEnumerable<RoomList> sortedAllList;

            // Example: rooms of this sheet with Favorite 3, 0 and 1 give the order 1, 3; the room
            // with 0 is left out.
            if (favorite){

                sortedAllList = allList.Where
                    (roomList => roomList.Seq == roomListSeq && roomList.Favorite != 0).OrderBy(roomList => roomList.Favorite);
            }else{
                // If TabIndex is neither 0 nor 1, groupId stays 0 and only rooms with Group_id 0
                // match.
                int groupId = 0;

                if(TabIndex == 0){
                    groupId = GroupId1;
                }else if(TabIndex == 1){
                    groupId = GroupId2;
                }              

                // Where is lazy, so this filter runs during the foreach below using the
                // roomListSeq and groupId values already fixed above.
                sortedAllList = allList.Where
                    (roomList => roomList.Seq == roomListSeq && roomList.Group_id == groupId);
            }

            //室の色情報を元に初期値を設定する
            HeyaStyleType heyaStyleType = HeyaStyleType.Real;
            if(AppStorage.Instance.CadSetting != null)
            {
                // The stored number is cast straight to the enum; a number with no matching member
                // reaches the default branch of SetImageColor and leaves the entry's visibility
                // and colour unset.
                heyaStyleType = (HeyaStyleType)AppStorage.Instance.CadSetting.RoomFloorStyle;
            }else{
                heyaStyleType = (HeyaStyleType)SettingsStorage.Instance.UserSetting.Room_floor_style;
            }

            foreach (RoomList roomList in sortedAllList)
            {
                // Each room gets a fresh view model wrapping the stored RoomList, so styling here
                // does not touch other entries.
                HeyaListViewModel model = new HeyaListViewModel();
                model.Room = roomList;
                SetImageColor(model, heyaStyleType);
                HeyaViewList.Add(model);
            }
        }

        public void SetHeyaInfo(HeyaListViewModel selectedModel)
        {
            // Model and PreviewModel each get their own Clone result rather than the list entry
            // itself, so the inputs and preview are held apart from the list.
            Model = (HeyaListViewModel)selectedModel.Clone();
            PreviewModel = (HeyaListViewModel)selectedModel.Clone();
        }

        /// <summary>
        /// パレット表示設定
        /// </summary>
        public void SetImageColor(HeyaListViewModel model, HeyaStyleType type)
        {
            // Exactly one of ImageVisibility and ColorVisibility ends Visible in each handled
            // style.
            switch (type)
            {
                // Real shows the texture image only when Image_path is non-empty and Texture is 1;
                // otherwise it shows the colour swatch.
                case HeyaStyleType.Real:
                    if (!string.IsNullOrEmpty(model.Room.Image_path) && model.Room.Texture == 1)
                    {
                        model.ImageVisibility = Visibility.Visible;
                        model.ColorVisibility = Visibility.Hidden;
                    }
                    else
                    {
                        model.ImageVisibility = Visibility.Hidden;
                        model.ColorVisibility = Visibility.Visible;
                    }
                    // The colour is set even when the image is shown, so a later switch to the
                    // swatch already has the right brush.
                    model.Color = CommonUtils.GetBrush(model.Room.Color);
                    break;
                case HeyaStyleType.Color:
                case HeyaStyleType.Gradation:
                    model.ImageVisibility = Visibility.Hidden;
                    model.ColorVisibility = Visibility.Visible;
                    model.Color = CommonUtils.GetBrush(model.Room.Color);
                    break;
                // Monochrome ignores the room's colour and always paints the swatch white.
                case HeyaStyleType.Monochrome:
                    model.ImageVisibility = Visibility.Hidden;
                    model.ColorVisibility = Visibility.Visible;
                    model.Color = new SolidColorBrush(Colors.White);
                    break;
                // An unknown style changes nothing on the model.
                default:
                    break;
            }
        }

        #region プロパティの宣言
        /// <summary>
        /// 一覧のアイテムの取得・設定
        /// </summary>
        public ObservableCollection<HeyaListViewModel> HeyaViewList
        {
            get { return heyaViewList; }
            // Unlike the other setters, this one raises a change notice even when the same
            // collection is assigned again.
            set
            {
                heyaViewList = value;
                this.RaisePropertyChanged("HeyaViewList");
            }
        }

        public int TabIndex
        {
            get
            {
                return tabIndex;
            }
            set
            {
                // This setter and the ones below skip notification when the value is unchanged.
                if (tabIndex == value) return;
                tabIndex = value;
                this.RaisePropertyChanged("TabIndex");
            }
        }

        public int GroupId1
        {
            get
            {
                return groupId1;
            }
            set
            {
                if (groupId1 == value) return;
                groupId1 = value;
                this.RaisePropertyChanged("GroupId1");
            }
        }

        public int GroupId2
        {
            get
            {
                return groupId2;
            }
            set
            {
                if (groupId2 == value) return;
                groupId2 = value;
                this.RaisePropertyChanged("GroupId2");
            }
        }

        public HeyaListViewModel Model
        {
            get
            {
                return model;
            }
            set
            {
                if (model == value) return;
                model = value;
                this.RaisePropertyChanged("Model");
            }
        }

        public HeyaListViewModel PreviewModel
        {
            get
            {
                return previewModel;
            }
            set
            {
                if (previewModel == value) return;
                previewModel = value;
                this.RaisePropertyChanged("PreviewModel");
            }
        }
        #endregion プロパティの宣言
    }
}

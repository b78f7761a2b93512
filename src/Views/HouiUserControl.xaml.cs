/*
 * A single shared panel for choosing a compass mark from every part with Houi 1. It lists them
 * with a small preview and name and shows the chosen one larger, always anchored at the center. In
 * placement mode a pick is broadcast with its path through the static selectChanged event; in edit
 * mode ViewModel.dataChanged is called instead. List rows and ViewModel.HouiViewList are rebuilt
 * together in the same order, so a row index maps directly to its model. Any anchor change made
 * through the linked PosTypeControllerViewModel is turned back to center.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;

namespace IxbeZo.Views
{
    /// <summary>
    /// HouiUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HouiUserControl : UserControl
    {
        public string Title { get; set; }

        /// <summary>
        /// 配置済みの方位を編集しているときtrue、新しく配置する方位を選んでいるときfalse
        /// </summary>
        public bool SelectMode { get; set; } = false;

        /// <summary>
        /// 選んだ方位のファイルパス
        /// </summary>
        public delegate void formSelectHandler(object sender, String path);
        public static event formSelectHandler selectChanged;

        public Custom.PosTypeControllerViewModel PosTypeVm { get; set; }

        /// <summary>
        /// パネルは一つだけで、最初に作っておく
        /// </summary>
        private static HouiUserControl instance = new HouiUserControl();

        /// <summary>
        /// Runs once, from the static initializer, on first use of the class.
        /// </summary>
        private HouiUserControl()
        {
            InitializeComponent();
            Initialize();
        }

        public static HouiUserControl Instance
        {
            get { return instance; }
        }

        //
        // 方位のUIを初期化
        //
        public void Initialize()
        {
            this.Title = "方位";

            SetHouiList(false);

            HouiListBox.SelectedIndex = -1;
            bihinView.Visibility = Visibility.Hidden;

            // Lets the view model clear this panel's selection and preview through InputCompleted.
            ViewModel.inputCompleted = InputCompleted;
        }

        /// <summary>
        /// 方位一覧で方位を選択した場合のイベント
        /// </summary>
        private void HouiListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (HouiListBox.SelectedItem == null)
            {
                // A cleared selection, as after InputCompleted or a list rebuild, lands here and
                // drops the selected model.
                ViewModel.SelectedViewModel = null;
                return;
            }

            // 一覧の項目とHouiViewListは同じ順に作ってある
            HouiViewListModel model = ViewModel.HouiViewList.ElementAt(HouiListBox.SelectedIndex);
            ViewModel.SelectedViewModel = model;
            // 方位は中央に配置する
            bihinView.showWithAnchorPoint(model.Path, CadElement.PosType.center_center);
            bihinView.Visibility = Visibility.Visible;
            // The stored InitAnchor is not used for display; both the preview and the linked
            // control use center.
            PosTypeVm?.SetViewPosType(CadElement.PosType.center_center);

            if (SelectMode)
            {
                // In edit mode the change goes to the view model, not to selectChanged.
                ViewModel.dataChanged?.Invoke(ViewModel);
            }
            else
            {
                selectChanged?.Invoke(sender, model.Path);

                // サイズ未設定の部材は表示範囲から取得する
                Rect bound = bihinView.getBound();
                // Zero sizes are filled from the large preview's bounds after selectChanged is
                // raised, and only in this model, which is rebuilt on the next list refresh.
                if (model.Height == 0)
                {
                    model.Height = bound.Height;
                }
                if (model.Width == 0)
                {
                    model.Width = bound.Width;
                }
            }
        }

        /// <summary>
        /// 方位一覧を作り直す
        /// </summary>
        /// <param name="edit">備品を保存した後はtrue（備品ファイルを読み直す）</param>
        public void SetHouiList(bool edit = false)
        {
            // Returns when the list box has not been created yet.
            if (this.HouiListBox == null) return;

            // Unlike GaikouUserControl there is no group, visibility or Kaidan filter: every part
            // with Houi 1 is listed, in Disp_code order.
            var list = SettingsStorage.Instance.UserBihinList.Where(x => x.Houi == 1).OrderBy(x => x.Disp_code).ToList();

            // 一覧とHouiViewListは同じ順に入れる
            ViewModel.HouiViewList.Clear();
            this.HouiListBox.Items.Clear();

            // 名前の幅（アイコンと余白の分を除く）
            double textWidth = 0;
            // Example: a list 250 wide gives names 185 wide; for any list under 185 wide MinWidth
            // 120 decides the width.
            if (HouiListBox.ActualWidth >= 65)
            {
                textWidth = HouiListBox.ActualWidth - 65;
            }

            foreach (BihinList b in list)
            {
                HouiViewListModel model = new HouiViewListModel();
                model.Name = b.Bihin_name;
                model.Path = Path.Combine(CommonUtils.GetDataDirectoryPath(), b.Path);
                // InitAnchor is still copied from the part even though display always uses center.
                model.InitAnchor = (CadElement.PosType)b.Init_anchor;
                model.Width = b.Width;
                model.Height = b.Height;

                BihinView bv = new BihinView();
                // edit true makes the preview reread the part file after a save.
                bv.showBihin(model.Path, edit);
                bv.Height = 35;
                bv.Width = 35;

                Canvas c = new Canvas();
                c.Height = 35;
                c.Children.Add(bv);

                Border border = new Border();
                border.BorderBrush = null;
                border.Height = 35;
                border.Child = new TextBlock()
                {
                    Text = model.Name,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = textWidth,
                    MinWidth = 120,
                };
                Canvas.SetLeft(border, 40);
                c.Children.Add(border);

                this.HouiListBox.Items.Add(c);
                // Added together with its row so the indexes stay aligned.
                ViewModel.HouiViewList.Add(model);
            }
        }

        public void SetPosTypeVM(Custom.PosTypeControllerViewModel vm)
        {
            PosTypeVm = vm;
            // 方位の基準位置は中央に決まっているので、変えられても中央の表示に戻す
            PosTypeVm.posTypeChangedDelegate = null;
            // The handler receives the requested anchor but ignores it and shows center again.
            PosTypeVm.posTypeChangedDelegate = (pt) => PosTypeVm.SetViewPosType(CadElement.PosType.center_center);
            // Sets the linked control to center right away, before any pick.
            PosTypeVm.SetViewPosType(CadElement.PosType.center_center);
        }

        /// <summary>
        /// 入力が終わったら選択と表示を消す
        /// </summary>
        public void InputCompleted(Object sender)
        {
            // When a row was selected, this runs HouiListBox_SelectionChanged with no item, which
            // clears SelectedViewModel.
            HouiListBox.SelectedIndex = -1;
            bihinView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 名前の幅は一覧の幅から決めるので、大きさが変わったら作り直す
        /// </summary>
        private void HouiListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clears the rows too, so a resize drops the current selection.
            SetHouiList(false);
        }
    }
}

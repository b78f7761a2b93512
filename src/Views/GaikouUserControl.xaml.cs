/*
 * A single shared panel for choosing exterior parts. It shows group toggle buttons, lists the
 * parts of the chosen group with a small preview and name, and shows a larger preview whose anchor
 * can be set by clicking it or through a linked PosTypeControllerViewModel. In placement mode
 * (SelectMode false), choices are broadcast through the static selectChanged event, and a null
 * path means no part. In edit mode they go to ViewModel.dataChanged instead. The list box rows and
 * ViewModel.GaikouViewList are rebuilt together in the same order, so handlers map a row index
 * straight to its model.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;

namespace IxbeZo.Views
{
    /// <summary>
    /// GaikouUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class GaikouUserControl : UserControl
    {
        public string Title { get; set; }

        /// <summary>
        /// 配置済みの外構を編集しているときtrue、新しく配置する外構を選んでいるときfalse
        /// </summary>
        public bool SelectMode { get; set; } = false;

        /// <summary>
        /// 選んだ外構のファイルパス、配置する外構をやめるときはnull
        /// </summary>
        public delegate void formSelectHandler(object sender, String path);
        /// <summary>
        /// Static, so every subscriber hears from the one shared panel.
        /// </summary>
        public static event formSelectHandler selectChanged;

        public Custom.PosTypeControllerViewModel PosTypeVm { get; set; }

        /// <summary>
        /// パネルは一つだけで、最初に作っておく
        /// </summary>
        private static GaikouUserControl instance = new GaikouUserControl();

        private GaikouUserControl()
        {
            InitializeComponent();
            Initialize();
        }

        public static GaikouUserControl Instance
        {
            get { return instance; }
        }

        //
        // 外構のUIを初期化(グループのボタン・一覧)
        //
        public void Initialize()
        {
            this.Title = "外構";

            this.gaikouGroupPanel.Children.Clear();
            // Only groups with Gaikou 1 are listed, in Disp_code order.
            foreach (BihinGroupList g in SettingsStorage.Instance.UserBihinGroupList.Where(x => x.Gaikou == 1).OrderBy(x => x.Disp_code))
            {
                // 最初は先頭のグループを選ぶ
                if (ViewModel.GroupId == 0)
                {
                    // GroupId 0 is taken to mean no group yet; a nonzero GroupId that matches none
                    // of the listed groups leaves every button unchecked.
                    ViewModel.GroupId = g.Group_id;
                }
                RadioButton btn = new RadioButton()
                {
                    Content = new TextBlock() { Text = g.Group_name },
                    Tag = g.Group_id,
                    GroupName = "gaikouGroup",
                    FontSize = 11,
                    Style = (Style)this.GridGaikouUserControl.FindResource("ToggleStyle"),
                    IsChecked = ViewModel.GroupId == g.Group_id,
                };
                // The handler is attached after IsChecked is set in the initializer, so the
                // starting check does not run GaikouGroup_Click.
                btn.Checked += this.GaikouGroup_Click;
                this.gaikouGroupPanel.Children.Add(btn);
            }

            SetGaikouList(false);

            // どの部材も選択されていない状態にする。
            GaikouListBox.SelectedIndex = -1;
            bihinView.Visibility = Visibility.Hidden;

            // Lets the view model clear this panel's selection and preview through InputCompleted.
            ViewModel.inputCompleted = InputCompleted;
        }

        /// <summary>
        /// グループのボタンを押した場合のイベント
        /// </summary>
        private void GaikouGroup_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the group id as a boxed int set in Initialize.
            ViewModel.GroupId = (int)((RadioButton)sender).Tag;
            SetGaikouList(false);

            //部材配置時は部材選択しないと変更されないように、配置する部材をやめる
            if (SelectMode == false)
            {
                // A null path tells listeners no part is chosen; in edit mode the edited part is
                // kept until another row is picked.
                selectChanged?.Invoke(new object(), null);
                bihinView.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 部材一覧で部材を選択した場合のイベント
        /// </summary>
        private void GaikouListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GaikouListBox.SelectedItem == null)
            {
                // A cleared selection, as after InputCompleted or a list rebuild, lands here and
                // drops the selected model.
                ViewModel.SelectedViewModel = null;
                return;
            }

            // 一覧の項目とGaikouViewListは同じ順に作ってある
            GaikouViewListModel model = ViewModel.GaikouViewList.ElementAt(GaikouListBox.SelectedIndex);
            ViewModel.SelectedViewModel = model;
            bihinView.showWithAnchorPoint(model.Path, model.InitAnchor);
            bihinView.Visibility = Visibility.Visible;
            // The preview and the linked anchor control both start from the part's stored
            // InitAnchor.
            PosTypeVm?.SetViewPosType(model.InitAnchor);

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
                // raised. They are written only into this model, which is rebuilt on the next list
                // refresh, not into the stored part list.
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
        /// 部材一覧を作り直す
        /// </summary>
        /// <param name="edit">備品を保存した後はtrue（備品ファイルを読み直す）</param>
        public void SetGaikouList(bool edit = false)
        {
            // Returns when the list box has not been created yet.
            if (this.GaikouListBox == null) return;

            // Parts must belong to the current group, have Visibility 1 and Kaidan other than 1;
            // they are ordered by Disp_code.
            var list = SettingsStorage.Instance.UserBihinList.Where(x => x.Group_id == ViewModel.GroupId && x.Visibility == 1 && x.Kaidan != 1)
                .OrderBy(x => x.Disp_code).ToList();

            // 一覧とGaikouViewListは同じ順に入れる
            ViewModel.GaikouViewList.Clear();
            this.GaikouListBox.Items.Clear();

            // 名前の幅（アイコンと余白の分を除く）
            double textWidth = 0;
            // Example: a list 250 wide gives names 185 wide; below 65 the width stays 0, and for
            // any list under 185 wide MinWidth 120 decides the width.
            if (GaikouListBox.ActualWidth >= 65)
            {
                textWidth = GaikouListBox.ActualWidth - 65;
            }

            foreach (BihinList b in list)
            {
                GaikouViewListModel model = new GaikouViewListModel();
                model.Name = b.Bihin_name;
                // Path is made absolute under the data directory for loading, while RelativePath
                // keeps the stored form.
                model.Path = Path.Combine(CommonUtils.GetDataDirectoryPath(), b.Path);
                model.RelativePath = b.Path;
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
                // Names start 40 from the left, past the 35-wide icon, inside a 35-high row.
                Canvas.SetLeft(border, 40);
                c.Children.Add(border);

                this.GaikouListBox.Items.Add(c);
                // Adding the row and the model in the same step keeps row index and model index
                // equal.
                ViewModel.GaikouViewList.Add(model);
            }
        }

        public void SetPosTypeVM(Custom.PosTypeControllerViewModel vm)
        {
            PosTypeVm = vm;
            // 代入なので、基準位置の変更はこのパネルだけに通知される
            PosTypeVm.posTypeChangedDelegate = null;
            // Anchor changes from the linked control go to setPosTypeToModel.
            PosTypeVm.posTypeChangedDelegate = setPosTypeToModel;
        }

        /// <summary>
        /// 入力が終わったら選択と表示を消す
        /// </summary>
        public void InputCompleted(Object sender)
        {
            GaikouListBox.SelectedIndex = -1;
            bihinView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 部材の基準位置を設定するためのメソッド
        /// </summary>
        /// <param name="pt">基準位置</param>
        private void setPosTypeToModel(CadElement.PosType pt)
        {
            // Nothing happens unless a part is selected.
            if (ViewModel.SelectedViewModel == null || GaikouListBox.SelectedIndex == -1) return;

            GaikouViewListModel model = ViewModel.SelectedViewModel;
            bihinView.showWithAnchorPoint(model.Path, pt);
            // Only in placement mode is the new anchor stored in the model and selectChanged
            // raised again with the same path; in edit mode just the preview changes.
            if (!SelectMode)
            {
                model.InitAnchor = pt;
                selectChanged?.Invoke(new object(), model.Path);
            }
        }

        /// <summary>
        /// 部材図をクリックした位置から基準位置を決める。
        /// </summary>
        private void viewGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.GaikouListBox.SelectedIndex == -1) return;

            // The click point is taken relative to the grid and turned into an anchor by
            // bihinView.div9.
            Point p = e.MouseDevice.GetPosition((Grid)sender);
            CadElement.PosType pt = (CadElement.PosType)bihinView.div9(p);
            setPosTypeToModel(pt);
            // The linked control is updated to match the click.
            PosTypeVm?.SetViewPosType(pt);
        }

        /// <summary>
        /// 名前の幅は一覧の幅から決めるので、大きさが変わったら作り直す
        /// </summary>
        private void GaikouListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rebuilding clears the rows, so the current selection is lost on every resize.
            SetGaikouList(false);
        }
    }
}

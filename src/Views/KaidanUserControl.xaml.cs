/*
 * Panel for setting up stairs, held in ViewModel: a hand-drawn stair on the Manual tab, or a stair
 * part chosen from a list on the Auto tab. In input mode, tab changes go to kaidanOpChanged, and
 * list or anchor-grid choices go to kaidanSelectedChanged. The SetSelectData overloads load an
 * existing element, set SelectMode, and from then on send list and anchor changes to
 * ViewModel.dataChanged. Selecting a hand-drawn stair also sends later view model property changes
 * to kaidanPropertyChanged until that stair reports deselection. SetKaidanList rebuilds the part
 * list from user settings and keeps KaidanViewList in the same order as the list box items.
 */
using IxbeZo.CadLib;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Dialog.ColorPicker;
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxbeZo.Views
{
    /// <summary>
    /// KaidanUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class KaidanUserControl : UserControl
    {
        #region プロパティ
        public string Title { get; set; }
        /// <summary>
        /// 階段表示リスト
        /// </summary>
        public List<BihinViewListModel> KaidanViewList { get; set; }
        #endregion

        #region イベント
        /// <summary>
        /// Receives the view model and the name of the changed property; Vm_PropertyChanged raises
        /// it.
        /// </summary>
        public delegate void KaidanPropertyChanged(KaidanUserControlViewModel viewModel, string propertyName);
        /// <summary>
        /// 手書きビューに値を通知する
        /// </summary>
        public KaidanPropertyChanged kaidanPropertyChanged;

        /// <summary>
        /// Raised from TabControl_SelectionChanged only when SelectMode is false.
        /// </summary>
        public delegate void KaidanOpChanged(KaidanUserControlViewModel viewModel);
        /// <summary>
        /// CadView側に値を通知する
        /// </summary>
        public KaidanOpChanged kaidanOpChanged;

        /// <summary>
        /// Raised after a list or anchor choice only when SelectMode is false; in select mode
        /// ViewModel.dataChanged is raised instead.
        /// </summary>
        public delegate void KaidanSelectedChanged(KaidanUserControlViewModel viewModel);
        /// <summary>
        /// CadView側に値を通知する
        /// </summary>
        public KaidanSelectedChanged kaidanSelectedChanged;
        #endregion

        #region フィールド
        /// <summary>
        /// グリッド元配置情報(X)
        /// </summary>
        private int[] dirX = new int[] { 0, 8, 4 };
        /// <summary>
        /// グリッド元配置情報(Y)
        /// </summary>
        private int[] dirY = new int[] { 0, 1, 2 };
        /// <summary>
        /// Created once when the class is first used, apart from any instance that XAML creates;
        /// the Instance property returns it.
        /// </summary>
        private static KaidanUserControl instance = new KaidanUserControl();
        #endregion

        #region コンストラクタ
        public KaidanUserControl()
        {
            InitializeComponent();

            // Called after InitializeComponent because it uses ViewModel and the named ColorPicker
            // element.
            Initialize();
        }
        #endregion

        #region インスタンス
        public static KaidanUserControl Instance
        {
            get { return instance; }
        }
        #endregion

        #region 初期化
        public void Initialize()
        {
            Title = "階段";
            // The width falls back to 0 when no CAD setting is loaded yet.
            ViewModel.Width = AppStorage.Instance.CadSetting != null ? (int)AppStorage.Instance.CadSetting.Module : 0;
            // The arrow option is on only when the user setting is exactly 1.
            ViewModel.IsWithVector = SettingsStorage.Instance.UserSetting.Kaidan_arrow == 1;
            ViewModel.Cut = KaidanCutType.Non;
            ViewModel.Ikken = 8;
            ViewModel.Magari = 3;
            ViewModel.IsReversed = false;
            ViewModel.SelectMode = false;
            ViewModel.IsOffsetedEdge = false;
            ViewModel.IsOffsetedWidth = true;
            ViewModel.Position = KaidanDrawType.Center;
            ViewModel.ComboBackground = Colors.Transparent;
            // Assigned with =, so any handler set earlier on this delegate is replaced.
            ColorPicker.changeColorDelegate = ColorPicker_ChangeColor;

        }
        #endregion

        #region イベント
        /// <summary>
        /// タブ変更時
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 部品リストの選択の変更もここまで上がってくるので、タブの変更だけを扱う
            if (e.Source != this.TabCon) return;
            var tabControl = (TabControl)sender;
            var selectedTabItem = (TabItem)tabControl.SelectedItem;
            if (tabControl.SelectedIndex < 0)
            {
                return;
            }
            // Each tab's Tag must hold a KaidanMode, or this cast throws.
            ViewModel.Mode = (KaidanMode)selectedTabItem.Tag;
            if (!ViewModel.SelectMode)
            {
                //追加用モード(CadView)側にイベントを送信
                kaidanOpChanged?.Invoke(ViewModel);
            }
        }

        /// <summary>
        /// Keeps ViewModel.Mode and the visible tab in step: Manual is tab 0 and Auto is tab 1, so
        /// the XAML tab order must match; any other mode changes nothing.
        /// </summary>
        private void SelectModeView(KaidanMode mode)
        {
            switch (mode)
            {
                case KaidanMode.Manual:
                    ViewModel.Mode = KaidanMode.Manual;
                    // Setting SelectedIndex raises TabControl_SelectionChanged, which sets Mode
                    // again from the tab's Tag.
                    TabCon.SelectedIndex = 0;
                    break;
                case KaidanMode.Auto:
                    ViewModel.Mode = KaidanMode.Auto;
                    TabCon.SelectedIndex = 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 塗りカラー変更時イベント
        /// </summary>
        private void ColorPicker_ChangeColor(object sender)
        {
            // The sender must be a ColorPickerControlView; any other sender gives null here.
            var controlView = sender as ColorPickerControlView;
            ViewModel.ComboBackground = controlView.CurrentColor.Color;
        }

        /// <summary>
        /// 幅芯ラジボタン変更時イベント
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            if (radioButton.Tag == null)
            {
                return;
            }
            // A non-null Tag must hold a KaidanDrawType.
            ViewModel.Position = (KaidanDrawType)radioButton.Tag;
        }

        /// <summary>
        /// 階段選択時イベント
        /// </summary>
        /// <param name="cadKaidan"></param>
        public void SetSelectData(CadKaidan cadKaidan)
        {
            if (cadKaidan == null || cadKaidan.PartIndex < 0)
            {
                return;
            }
            // Unhooked while the stair's values are copied in, so these assignments are not sent
            // to the hand-drawn view; hooking it again at the end leaves exactly one subscription.
            ViewModel.PropertyChanged -= Vm_PropertyChanged;

            //選択状態に切り替え
            ViewModel.CadKaidan = cadKaidan;
            // Clearing the part marks this selection as a hand-drawn stair, which
            // KaidanListBox_SelectionChanged checks before taking an anchor.
            ViewModel.CadBihin = null;
            ViewModel.Position = cadKaidan.Position;
            //位置のボタンも階段に合わせる（押したボタンだけが変更になる）
            (cadKaidan.Position == KaidanDrawType.Left ? RadioLeft : cadKaidan.Position == KaidanDrawType.Right ? RadioRight : RadioCenter).IsChecked = true;
            ViewModel.ComboBackground = cadKaidan.FillColor;
            ViewModel.Cut = cadKaidan.Cut;
            ViewModel.Ikken = cadKaidan.Ikken;
            ViewModel.Magari = cadKaidan.Magari;
            ViewModel.IsReversed = cadKaidan.IsReversed;
            ViewModel.IsWithVector = cadKaidan.IsWithVector;
            ViewModel.Width = (int)cadKaidan.Width;
            // PartIndex is non-negative after the guard above, but it must also be within
            // DanArray.
            ViewModel.Dan = cadKaidan.DanArray[(int)cadKaidan.PartIndex];
            ViewModel.IsOffsetedWidth = cadKaidan.IsOffsetedWidth;
            ViewModel.IsOffsetedEdge = cadKaidan.IsOffsetedEdge;
            // 選択モードにしてからタブを替えるので、タブの変更で入力の操作は始まらない
            ViewModel.SelectMode = true;
            SelectModeView(KaidanMode.Manual);

            //CadView側からDeselect通知を受け取るイベント登録
            ViewModel.CadKaidan.deselectedCallback += CadView_DeselectCallback;
            ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Vm_PropertyChanged);
        }

        /// <summary>
        /// CadView側のDeselect時イベント情報を受け取るコールバック
        /// </summary>
        /// <param name="ce"></param>
        private void CadView_DeselectCallback(CadElement ce)
        {
            //離脱時は値をViewModel側に値を送信せず、Deselect通知を受け取ったというイベント情報だけを消す
            ViewModel.CadKaidan.deselectedCallback -= CadView_DeselectCallback;
            ViewModel.PropertyChanged -= Vm_PropertyChanged;
            // Clears every subscriber of this delegate, so the hand-drawn view must assign it
            // again before the next selection sends values.
            kaidanPropertyChanged = null;
        }

        /// <summary>
        /// ViewModel側の値が変更されたというイベント情報を受け取る
        /// </summary>
        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property changes are sent on only while ViewModel.SelectManualMode is true;
            // otherwise they are dropped.
            if (ViewModel.SelectManualMode)
            {
                //値変更時は手書きビューにViewModel側の値を送信する
                kaidanPropertyChanged?.Invoke(ViewModel, e.PropertyName);
            }
        }

        /// <summary>
        /// 絵画部品選択時イベント
        /// </summary>
        public void SetSelectData(CadBihin cadBihinKaidan)
        {
            if (cadBihinKaidan == null || string.IsNullOrEmpty(cadBihinKaidan.name))
            {
                return;
            }
            // Set before the tab switch so TabControl_SelectionChanged does not send
            // kaidanOpChanged.
            ViewModel.SelectMode = true;
            SelectModeView(KaidanMode.Auto);
            // Assigned before the list is rebuilt and selected, so KaidanListBox_SelectionChanged
            // copies this part's posType into the chosen entry.
            ViewModel.CadBihin = cadBihinKaidan;
            // Rebuilds the list so that list indexes and KaidanViewList indexes match before the
            // name search.
            SetKaidanList(false);
            for (int i = 0; i < KaidanViewList.Count(); i++)
            {
                if (KaidanViewList[i].Name == cadBihinKaidan.name)
                {
                    // This raises KaidanListBox_SelectionChanged, which already sets
                    // SelectedViewModel and raises dataChanged; the next two lines set the same
                    // values again.
                    KaidanListBox.SelectedIndex = i;
                    ViewModel.SelectedViewModel = KaidanViewList[i];
                    ViewModel.SelectedViewModel.InitAnchor = cadBihinKaidan.posType;
                    break;
                }
            }
            // This runs even when no list entry matches the part name, and then SelectedViewModel
            // keeps its earlier value, which may be null.
            if (ViewModel.SelectedViewModel != null)
            {
                bihinView.showWithAnchorPoint(ViewModel.SelectedViewModel.Path, cadBihinKaidan.posType);
            }
        }

        /// <summary>
        /// 基準位置選択時イベント
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SelectedViewModel is read below without a null check; a list selection sets it in
            // KaidanListBox_SelectionChanged.
            if (KaidanListBox.SelectedIndex == -1)
            {
                return;
            }
            var grid = (Grid)sender;
            var dot = e.MouseDevice.GetPosition(grid);
            // The grid is split into 3 by 3 cells of equal size.
            double wUnit = grid.ActualWidth / 3;
            double hUnit = grid.ActualHeight / 3;

            bool isSelected = false;
            // Each test rectangle starts at the top-left corner, so the first rectangle in
            // x-then-y order that holds the point gives the cell. Rect.Contains counts edges, so a
            // click on a cell border picks the lower cell.
            RectangleGeometry rg = new RectangleGeometry();
            for (int x = 0; x < 3 && !isSelected; x++)
            {
                for (int y = 0; y < 3 && !isSelected; y++)
                {
                    rg.Rect = new Rect(0, 0, (x + 1) * wUnit, (y + 1) * hUnit);
                    if (rg.Rect.Contains(dot))
                    {
                        //クリックされた位置から、左上からの部品比率と配置方向から切れの部品配置
                        int posType = dirX[x] + dirY[y];
                        // Column offsets 0, 8, 4 plus row offsets 0, 1, 2. For example, a click at
                        // (1.5w, 1.5h) fails every x=0 rectangle and (2w, 1h), then falls in (2w,
                        // 2h), giving 8 + 1 = 9; a click at (2.5w, 0.5h) gives 4 + 0 = 4.
                        ViewModel.SelectedViewModel.InitAnchor = (CadElement.PosType)posType;
                        isSelected = true;
                    }
                }
            }
            // If no cell matched, the preview is redrawn with the anchor it already had.
            var bv = ViewModel.SelectedViewModel;
            bihinView.showWithAnchorPoint(bv.Path, bv.InitAnchor);
            if (ViewModel.SelectMode)
            {
                ViewModel.dataChanged?.Invoke(ViewModel);
            }
            else
            {
                kaidanSelectedChanged?.Invoke(ViewModel);
            }
        }

        /// <summary>
        /// 部品表示(リスト選択時イベント)
        /// </summary>
        private void KaidanListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means nothing is selected, so the preview is hidden and no event is
            // raised.
            if (KaidanListBox.SelectedIndex < 0)
            {
                bihinView.Visibility = Visibility.Hidden;
                return;
            }
            // Uses the same index as the list box because SetKaidanList fills both lists in the
            // same order.
            var bv = KaidanViewList.ElementAt(KaidanListBox.SelectedIndex);
            ViewModel.SelectedViewModel = bv;
            //選択値に初期位置を含める（手書きの階段を選んでいる時は部品が無い）
            if (ViewModel.SelectMode && ViewModel.CadBihin != null)
            {
                bv.InitAnchor = ViewModel.CadBihin.posType;
            }
            bihinView.showWithAnchorPoint(bv.Path, bv.InitAnchor);
            bihinView.Visibility = Visibility.Visible;
            if (ViewModel.SelectMode)
            {
                ViewModel.dataChanged?.Invoke(ViewModel);
            }
            else
            {
                kaidanSelectedChanged?.Invoke(ViewModel);
            }
        }

        /// <summary>
        /// 部品選択リスト初期化
        /// </summary>
        /// <param name="edit">外部部品モード選択時にtrue</param>
        public void SetKaidanList(bool edit = false)
        {
            // Only user parts flagged with Kaidan equal to 1 are listed, sorted by Disp_code;
            // ToList takes a snapshot of the settings list.
            var bihinLists = SettingsStorage.Instance.UserBihinList
                .Where(x => x.Kaidan == 1)
                .OrderBy(x => x.Disp_code)
                .ToList().AsEnumerable();

            KaidanListBox.Items.Clear();
            KaidanViewList = new List<BihinViewListModel>();

            var textWidth = 0d;
            // The text gets the list width minus 65 (35 for the preview plus room around it), or 0
            // when narrower; MinWidth 120 still applies. For example, a 200-wide list gives text
            // 135 wide.
            if (KaidanListBox.ActualWidth >= 65)
            {
                textWidth = KaidanListBox.ActualWidth - 65;
            }
            foreach (var b in bihinLists)
            {
                var bv = new BihinViewListModel();
                bv.Name = b.Bihin_name;
                bv.Path = System.IO.Path.Combine(CommonUtils.GetDataDirectoryPath(), b.Path);
                bv.RelativePath = b.Path;
                bv.InitAnchor = (CadElement.PosType)b.Init_anchor;
                //プレビュー
                var bihinView = new BihinView();
                // The edit flag is passed to the preview; callers here always pass false.
                bihinView.showBihin(bv.Path, edit);
                var canvas = (Canvas)bihinView;
                canvas.Height = 35;
                canvas.Width = 35;
                var canvasOuter = new Canvas
                {
                    Height = 35
                };
                canvasOuter.Children.Add(canvas);
                //プレビュー誤操作防止枠
                var border = new Border()
                {
                    BorderBrush = null,
                    Height = 35,
                };
                //テキスト
                var text = new TextBlock()
                {
                    Text = bv.Name,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = textWidth,
                    MinWidth = 120,
                };

                border.Child = text;
                // The text starts at 40, just right of the 35-wide preview.
                Canvas.SetLeft(border, 40);
                canvasOuter.Children.Add(border);
                KaidanListBox.Items.Add(canvasOuter);
                // Added in the same loop pass as its list box item, which keeps the two indexes
                // equal.
                KaidanViewList.Add(bv);
            }
        }

        public void ReloadKaidanList()
        {

        }

        private void KaidanListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rebuilds every entry so the text width follows the new list width.
            SetKaidanList(false);
        }

        #endregion
    }
}

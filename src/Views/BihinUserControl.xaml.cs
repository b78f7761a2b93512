/*
 * Drives the part (備品) picker panel: group radio buttons per tab, the part list for the chosen
 * group and class, and a preview (bihinView) with anchor and flips. A single instance is created
 * statically and reached through Instance. Group, class and tab changes call SetBihinList, which
 * rebuilds ViewModel.BihinViewList and BihinListBox.Items in the same order, so list indexes match
 * models. SetSelectData turns on SelectMode for editing a placed CadBihin. In that mode, choices
 * go to ViewModel.dataChanged instead of the static selectChanged event. FlipVm and PosTypeVm must
 * be set through SetFlipVM and SetPosTypeVM before selections or clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.ViewModels;
using IxbeZo.Data.Storage;
using Column = System.Windows.Controls.Grid;

namespace IxbeZo.Views
{
    /// <summary>
    /// BihinUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class BihinUserControl : System.Windows.Controls.UserControl
    {
        /*
        ボタンイメージ画像一覧
          0	カーテンボックス（システム予約）
          1	設備
          2	スイッチ（照明）
          3	Av端子
          4	天井カセット
          5	コンセント（電話）
          6	仕切板
          7	建具収納
          8   コンセント
          9   エアコン
          10  造作（腰長押）
          11  電動シャッター
          12  間仕切扉
          13  ロールスクリーン
          14  外壁
        */
        private readonly Dictionary<int, String> DicIconImage = new Dictionary<int, String>(){
            {1,"D001.png"},
            {2,"D002.png"},
            {3,"D003.png"},
            {4,"D005.png"},
            {5,"D009.png"},
            {6,"D013.png"},
            {7,"D012.png"},
            {8,"D004.png"},
            {9,"D010.png"},
            {10,"D008.png"},
            {11,"D007.png"},
            {12,"D011.png"},
            {13,"D014.png"},
            {14,"D006.png"}};

        /// <summary>
        /// Initialize sets the title to 備品.
        /// </summary>
        public String Title { get; set; }

        public delegate void formSelectHandler(object sender, String name);
        /// <summary>
        /// Static, so handlers receive every change from the single instance. It is raised with
        /// null to clear the choice and with the part's file path when a part is chosen.
        /// </summary>
        public static event formSelectHandler selectChanged;
        public delegate void BihinListSelectDelegate(BihinUserControlViewModel vm);
        /// <summary>
        /// Called after every list selection change, and when SetSelectData finds the placed part.
        /// </summary>
        public BihinListSelectDelegate bihinListSelectDelegate;

        /// <summary>
        /// True after SetSelectData, when the panel is editing a placed part instead of choosing
        /// one to place.
        /// </summary>
        public bool SelectMode { get; set; } = false;

        public Custom.BihinPlaceControllerViewModel FlipVm { get; set; }
        public Custom.PosTypeControllerViewModel PosTypeVm { get; set; }

        /// <summary>
        /// Created eagerly, and the private constructor means no other instance can be made.
        /// </summary>
        private static BihinUserControl instance = new BihinUserControl();
        private int[] dirX = new int[]  { 0, 8, 4 };
        private int[] dirY = new int[]  { 0, 1, 2 };

        private BihinUserControl()
        {
            InitializeComponent();

            ViewModel.SelectedGroupId_0 = 1;    // ボタンタブ１～７の場合に対応するグループID
            ViewModel.SelectedGroupId_1 = 5;    // ボタンタブ８～１４の場合に対応するグループID
            ViewModel.SelectedClassid = 0;      // ボタンタブ１５以下の場合に対応するグループID
            // The starting group ids are set before Initialize so that the matching radio buttons
            // start checked.
            Initialize();
        }

        public static BihinUserControl Instance
        {
            get { return instance; }
        }

        //
        // 備品のUIを初期化(ボタン・テキストなど)
        //
        public void Initialize()
        {
            this.Title = "備品";

            // 基本備品と外構備品のボタンリストを初期化する
            this.kihonGroupPanel.Children.Clear();
            this.etcGroupPanel.Children.Clear();
            RadioButton firstRadio = null;

            // Only groups with Gaikou 0 and Tab_code 0 or 1 get buttons.
            foreach (BihinGroupList g in SettingsStorage.Instance.UserBihinGroupList.Where(x => x.Gaikou == 0 && (x.Tab_code == 0 || x.Tab_code == 1)))
            {
                // 各アイコンリストのアイコン設定
                Image img = new Image();
                // A Group_id missing from DicIconImage makes the indexer throw
                // KeyNotFoundException.
                Uri iconUri = new Uri("/Resources/Images/D_bihin/" + DicIconImage[g.Group_id], UriKind.Relative);
                img.Source = new System.Windows.Media.Imaging.BitmapImage(iconUri);
                img.Width = 16;
                img.Height = 16;
                img.HorizontalAlignment = HorizontalAlignment.Left;

                // 各アイコンのテキスト設定
                TextBlock txt = new TextBlock() { Text = g.Group_name };
                txt.HorizontalAlignment = HorizontalAlignment.Center;

                // アイコンリストの親となるグリットの設定
                Column g1 = new Column();
                // Each button holds an 83 × 16 grid, with the 16-pixel icon in an 18-pixel first
                // column and the name in the second.
                g1.Width = 83;
                g1.Height = 16;
                ColumnDefinition c0 = new ColumnDefinition();
                c0.Width = new GridLength(18);
                ColumnDefinition c1 = new ColumnDefinition();
                g1.ColumnDefinitions.Add(c0);
                g1.ColumnDefinitions.Add(c1);
                img.SetValue(Grid.RowProperty, 0);
                img.SetValue(Grid.ColumnProperty, 0);
                g1.Children.Add(img);
                txt.SetValue(Grid.RowProperty, 0);
                txt.SetValue(Grid.ColumnProperty, 1);
                g1.Children.Add(txt);

                // 各アイコンリストの親となるボタンの設定
                RadioButton btn = new RadioButton();
                btn.Content = g1;
                btn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                // The group id is stored as a string. BihinGroup_Click parses it back, and
                // SetSelectData compares it.
                btn.Tag = g.Group_id.ToString();
                btn.Style = (Style)this.GridBihinUserControl.FindResource("ToggleStyle");
                // Names of seven or more characters use 9.5-point text so they fit the fixed
                // width.
                if (g.Group_name.Length >= 7)
                {
                    btn.FontSize = 9.5;
                }
                else
                {
                    btn.FontSize = 11;
                }

                if (g.Tab_code == 0)
                {
                    btn.GroupName = "kihonGroup";
                    // IsChecked is set before the Checked handler is attached, so the starting
                    // check does not call BihinGroup_Click.
                    if (ViewModel.SelectedGroupId_0 == g.Group_id)
                    {
                        btn.IsChecked = true;
                    }
                    btn.Checked += this.BihinGroup_Click;
                    kihonGroupPanel.Children.Add(btn);
                }
                else if (g.Tab_code == 1)
                {
                    btn.GroupName = "etcGroup";
                    if (ViewModel.SelectedGroupId_1 == g.Group_id)
                    {
                        btn.IsChecked = true;
                    }
                    btn.Checked += this.BihinGroup_Click;
                    etcGroupPanel.Children.Add(btn);
                }
            }

            // どの部材も選択されていない状態にする。
            BihinListBox.SelectedIndex = -1;

            // WPFのBihinViewも初期化する
            bihinView.Visibility = Visibility.Hidden;

            // 空き枠をダミーのボタンで埋める
            while (etcGroupPanel.Children.Count < 8)
            {
                // The etc panel is filled up to eight buttons. For example, five real groups get
                // three dummies labelled ダミー5 to ダミー7. Dummies have no Tag and no handler.
                firstRadio = new RadioButton();
                TextBlock dummyLabel = new TextBlock() { Text = "ダミー" + etcGroupPanel.Children.Count.ToString() };
                firstRadio.Content = dummyLabel;
                firstRadio.GroupName = "etcGroup";
                firstRadio.Style = (Style)this.GridBihinUserControl.FindResource("ToggleStyle");
                firstRadio.FontSize = 11;
                etcGroupPanel.Children.Add(firstRadio);
            }

            // The view model calls InputCompleted when a placement finishes.
            ViewModel.inputCompleted = InputCompleted;
        }

        /// <summary>
        /// 部材一覧を押した場合のイベント
        /// 種類「基本・外構」で押したときも発動
        /// </summary>
        private void BihinGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton btn = (RadioButton)sender;

            // 基本・外構でタブを考慮する。
            if (ViewModel.SelectedTabIndex == 0)
            {
                // The tab that is shown decides which group id is updated. A tab index other than
                // 0 or 1 leaves both unchanged.
                ViewModel.SelectedGroupId_0 = int.Parse(btn.Tag.ToString());
            }
            else if (ViewModel.SelectedTabIndex == 1)
            {
                ViewModel.SelectedGroupId_1 = int.Parse(btn.Tag.ToString());
            }

            bool Kaidan = false;
            SetBihinList(Kaidan);

            //部材配置時は部材選択しないと変更されないように，備品選択の時はクリック時に実行（部材配置OFF）
            if (SelectMode == false && bihinView != null)
            {
                // When placing, a group change clears the chosen part by sending null and hides
                // the preview.
                if (selectChanged != null) selectChanged(new object(), null);
                bihinView.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// 部材一覧で部材を選択した場合のイベント
        /// </summary>
        private void BihinListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (BihinListBox.SelectedItem != null)
            {
                // The list box index is valid for BihinViewList because SetBihinList fills both in
                // the same order.
                BihinViewListModel model = ViewModel.BihinViewList.ElementAt(BihinListBox.SelectedIndex);
                if (SelectMode)
                {
                    // When editing a placed part, the anchor comes from that part instead of the
                    // list default.
                    model.InitAnchor = ViewModel.CadBihin.posType;
                }
                bihinView.showWithAnchorPoint(model.Path, model.InitAnchor, FlipVm.FlipHorizontal, FlipVm.FlipVertical);
                PosTypeVm.SetViewPosType(model.InitAnchor);
                ViewModel.SelectedViewModel = model;

                if (SelectMode)
                {
                    // When editing, the change goes to dataChanged and selectChanged is not
                    // raised.
                    ViewModel.dataChanged?.Invoke(ViewModel);
                }
                else
                {
                    if (selectChanged != null) selectChanged(sender, model.Path);

                    // サイズ未設定の部材は表示範囲から取得する
                    Rect bound = bihinView.getBound();
                    if (ViewModel.SelectedViewModel.Height == 0)
                    {
                        ViewModel.SelectedViewModel.Height = bound.Height;
                    }
                    if (ViewModel.SelectedViewModel.Width == 0)
                    {
                        ViewModel.SelectedViewModel.Width = bound.Width;
                    }
                }

                bihinView.Visibility = Visibility.Visible;
                // The anchor view is set again, this time with the current flips.
                PosTypeVm.SetViewPosType(model.InitAnchor, FlipVm.FlipHorizontal, FlipVm.FlipVertical);
            }
            else
            {
                // When nothing is selected, the view model's selection is cleared before the
                // delegate runs.
                ViewModel.SelectedViewModel = null;
            }

            bihinListSelectDelegate?.Invoke(this.ViewModel);
        }

        public void SetBihinList( bool edit = false)
        {
            // Calls can arrive before InitializeComponent has created the list box.
            if (this.BihinListBox == null) return;
            // データリスト => 備品リスト
            // データベースの設定

            var bgd = SettingsStorage.Instance.UserBihinList.Where(x => x.Group_id == (ViewModel.SelectedTabIndex == 0 ? ViewModel.SelectedGroupId_0 : ViewModel.SelectedGroupId_1)
                        && x.Visibility == 1 && x.Kaidan != 1
                        && (ViewModel.SelectedClassid != 0 ? x.Class_id == ViewModel.SelectedClassid : x.Class_id != -1))
                        .OrderBy(x => x.Disp_code).AsEnumerable().ToList();

            // Both lists are cleared together to keep their indexes aligned.
            ViewModel.BihinViewList.Clear();
            this.BihinListBox.Items.Clear();

            // ボタンサイズを変更
            double bih = 0;
            // The name width is the list width minus 65, so a width of 200 gives 135. Below 65 it
            // stays 0, and MinWidth 120 applies.
            if (BihinListBox.ActualWidth >= 65)
            {
               bih = BihinListBox.ActualWidth - 65;
            }


            //グループ選択
            foreach (BihinList b in bgd)
            {
                BihinViewListModel model = new BihinViewListModel();
                model.Name = b.Bihin_name;
                // Path is the full file path under the data directory, and RelativePath keeps the
                // stored value.
                model.Path = Path.Combine(Utils.CommonUtils.GetDataDirectoryPath(), b.Path);
                model.RelativePath = b.Path;//5003～に対応
                model.InitAnchor = (CadElement.PosType)b.Init_anchor;
                model.Width = b.Width;
                model.Height = b.Height;

                BihinView bv = new BihinView();
                bv.showBihin(model.Path, edit);

                System.Windows.Controls.Canvas c = bv;
                if (FlipVm != null && FlipVm.FlipHorizontal == true)
                {
                    // xamlに設定したScaleTransformは、最初にbihinView.RenderTransformOrigin とコードで設定してから
                    // RenderTransformOriginを設定しないと狂う。
                    // BihinList[0]選択中に値が更新される。（XAMLの初期値(0.5, 0.5)に値を設定する必要あり）
                    c.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                    ScaleTransform st = new ScaleTransform(-1, 1);
                    c.RenderTransform = st;
                    // When the preview is mirrored, the default anchor is flipped horizontally to
                    // match.
                    model.InitAnchor = model.InitAnchor.flipH();
                }

                // Each row is a 35-pixel thumbnail with its name placed 40 pixels from the left.
                c.Height = 35;
                c.Width = 35;

                System.Windows.Controls.Canvas c2 = new System.Windows.Controls.Canvas();
                c2.Height = 35;
                c2.Children.Add(c);

                Border border = new Border();
                border.BorderBrush = null;
                border.Height = 35;

                TextBlock textBlock = new TextBlock();
                textBlock.Text = model.Name;
                textBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.Width = bih;
                textBlock.MinWidth = 120;
                border.Child = textBlock;
                System.Windows.Controls.Canvas.SetLeft(border, 40); ;
                c2.Children.Add(border);
                this.BihinListBox.Items.Add(c2);
                
                // Added right after its row, so model index i matches list item i.
                ViewModel.BihinViewList.Add(model);
            }
            
            if (this.BihinListBox.Items.Count > 0)
            {
                // The list is scrolled back to the top after each rebuild.
                this.BihinListBox.ScrollIntoView(BihinListBox.Items[0]);
            }
        }

        public void SetSelectData(CadBihin cadBihin)
        {
            // A placed part with no name cannot be matched to a list entry.
            if (string.IsNullOrEmpty(cadBihin.name)) return;

            // 部材が所属するグループを探す
            var model = SettingsStorage.Instance.UserBihinList.Where(x => x.Bihin_name == cadBihin.name).FirstOrDefault();
           
            // The first list entry with the same name decides the group. If none matches, nothing
            // changes.
            if (model == null) return;

            // 部材配置による更新呼び出しの表示切り替え
            SelectMode = true;

            // 配置部材情報
            ViewModel.CadBihin = cadBihin;

            //いったん種類選択をいったん解除
            ViewModel.SelectedClassid = 0;
            // The class filter is reset to all classes so the placed part is sure to appear.
            allRadio.IsChecked = true;

            // 表示するタブと、グループのリストを決定する
            foreach (System.Windows.Controls.TabItem tab in bihinGroupControl.Items)
            {
                System.Windows.Controls.WrapPanel group = (WrapPanel)tab.Content;

                bool m_doBreak = false;
                foreach (Object obj in group.Children)
                {
                    // RadioButtonだけ対象とする
                    if (obj is RadioButton)
                    {
                        RadioButton it = obj as RadioButton;
                        if (Convert.ToInt32(it.Tag) == model.Group_id)
                        {
                            ViewModel.SelectedTabIndex = int.Parse(tab.Tag.ToString());
                            bihinGroupControl.SelectedIndex = ViewModel.SelectedTabIndex;
                            it.IsChecked = true;
                            m_doBreak = true;
                            break;
                        }
                    }
                }
                // ２重ループを抜ける
                if (m_doBreak)
                {
                    break;
                }
            }

            // 種類（ラジオボタン）× グループ（備品のボタングループ）で部材一覧（備品一覧）を表示

            // 選択中の備品ID
            if (ViewModel.SelectedTabIndex == 0 && ViewModel.SelectedGroupId_0 != 0)
            {
                ViewModel.SelectedGroupId_0 = model.Group_id;
            }
            else if (ViewModel.SelectedTabIndex == 1 && ViewModel.SelectedGroupId_1 != 0)
            {
                ViewModel.SelectedGroupId_1 = model.Group_id;
            }

            // SetBihinList()で下記がすべてリセットされるため、先に選択状態を処理済みとする。
            BihinListBox.SelectedIndex = -1;

            // 親となるプロパティの値を配置するオブジェクトの表示状態に合わせる
            FlipVm.SetViewHorizontalCheckBox(cadBihin.Width < 0);
            for (int i = 0; i < ViewModel.BihinViewList.Count(); i++)
            {
                BihinViewListModel tmpBihin = ViewModel.BihinViewList[i];
                // Every model up to the match takes the placed part's anchor.
                tmpBihin.InitAnchor = ViewModel.CadBihin.posType;
                    
                // 部材一覧の中から、配置する部材をセットする
                if (tmpBihin.Name == model.Bihin_name)
                {
                    // 部品アイコンの選択状態にする（アイコンの黄色枠が表示される）
                    BihinListBox.SelectedIndex = i;
                    BihinListBox.ScrollIntoView(BihinListBox.SelectedItem);
                    // The preview flips follow the signs of the placed part's Width and Height.
                    bihinView.showWithAnchorPoint(tmpBihin.Path, cadBihin.posType, cadBihin.Width < 0, cadBihin.Height < 0);

                    bihinListSelectDelegate?.Invoke(this.ViewModel);
                    break;
                }
            }
        }

        public void SetFlipVM(Custom.BihinPlaceControllerViewModel vm)
        {
            FlipVm = vm;
            // Removing before adding keeps a single subscription when SetFlipVM is called more
            // than once.
            FlipVm.flipBihinDelegate -= FlipVm_PropertyChanged;
            FlipVm.flipBihinDelegate += FlipVm_PropertyChanged;
        }

        private void FlipVm_PropertyChanged(Custom.BihinPlaceControllerViewModel vm)
        {
            if (SelectMode == true)
            {
                // The index is saved because SetBihinList clears the list box, then it is restored
                // after the rebuild.
                int tmpIndex = BihinListBox.SelectedIndex;

                // 適切なタイミングでないと初期化されないバグあり
                SetBihinList(false);

                BihinViewListModel model = ViewModel.BihinViewList.ElementAt(tmpIndex);
                PosTypeVm.SetViewPosType(model.InitAnchor, FlipVm.FlipHorizontal, FlipVm.FlipVertical);

                bihinView.showWithAnchorPoint(model.Path, model.InitAnchor, FlipVm.FlipHorizontal, FlipVm.FlipVertical);

                BihinListBox.SelectedIndex = tmpIndex;
            }
            else
            {
                // 適切なタイミングでないと初期化されないバグあり
                int tmpIndex = BihinListBox.SelectedIndex;
                SetBihinList(false);
                // When placing, the preview is shown again only if a part was selected before the
                // rebuild. Otherwise it stays hidden.
                if (tmpIndex >= 0)
                {
                    bihinView.Visibility = Visibility.Visible;
                    BihinViewListModel model = ViewModel.BihinViewList.ElementAt(tmpIndex);
                    PosTypeVm.SetViewPosType(model.InitAnchor, FlipVm.FlipHorizontal, FlipVm.FlipVertical);
                    bihinView.showWithAnchorPoint(model.Path, model.InitAnchor, FlipVm.FlipHorizontal, FlipVm.FlipVertical);
                    BihinListBox.SelectedIndex = tmpIndex;
                }
                else
                {
                    bihinView.Visibility = Visibility.Hidden;
                }
            }
        }

        public void SetPosTypeVM(Custom.PosTypeControllerViewModel vm)
        {
            PosTypeVm = vm;
            // Assigning instead of adding replaces any earlier handler, so only this control gets
            // anchor changes.
            PosTypeVm.posTypeChangedDelegate = null;
            PosTypeVm.posTypeChangedDelegate = PosTypeVm_PosTypeChangedDelegate;
        }

        private void PosTypeVm_PosTypeChangedDelegate(CadElement.PosType pt)
        {
            // The anchor bits change only when exactly one flip is on and pt lacks some center_top
            // bit. Then right_top is XORed in. With no flip or both flips on, pt passes through
            // unchanged.
            if (FlipVm.FlipHorizontal == false || FlipVm.FlipVertical == false)
            {
                if (FlipVm.FlipHorizontal == false && FlipVm.FlipVertical == false)
                {
                    // 合わせたが異常動作対策
                }
                else if ((pt & CadElement.PosType.center_top) != CadElement.PosType.center_top)
                {
                    //片側フリップがONの時、上位ビット下位ビットをスワップ
                    //下位４ビットは、中央セルの設定フラグなのでスワップしない。
                    pt ^= CadElement.PosType.right_top;
                }
            }
            setPosTypeToModel(pt);
        }

        // 備品をリロードする
        // データベース初期化後に呼ばれる。
        public void ReloadBihinList()
        {
        }

        private void bihinGroupControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            bool baaikou = false;
            // A tab change rebuilds the list for the group id stored for that tab.
            SetBihinList(baaikou);
            //部材配置時は部材選択しないと変更されないように，備品選択の時はクリック時に実行（部材配置OFF）
            if (SelectMode == false && bihinView != null)
            {
                if (selectChanged != null) selectChanged(new object(), null);
                bihinView.Visibility = Visibility.Hidden;
            }

        }

        private void BihinListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 備品一覧のウィンドウサイズが変更されたイベント
            SetBihinList(false);
        }

        public void InputCompleted(Object sender)
        {
            // After a placement finishes, the selection is cleared and the preview hidden, ready
            // for the next choice.
            BihinListBox.SelectedIndex = -1;
            bihinView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 部材の基準位置を設定するためのメソッド
        /// </summary>
        /// <param name="pt">基準位置</param>
        private void setPosTypeToModel(CadElement.PosType pt)
        {
            // Needs a selected part, both in the view model and in the list box.
            if (ViewModel.SelectedViewModel == null || BihinListBox.SelectedIndex == -1) return;

            BihinViewListModel model = ViewModel.SelectedViewModel;
            //部材表示
            bihinView.showWithAnchorPoint(model.Path, pt, FlipVm.FlipHorizontal, FlipVm.FlipVertical);
            if (SelectMode) { }
            else
            {
                // Only when placing is the anchor stored, and selectChanged is raised again with
                // the path. When editing, only the preview changes.
                ViewModel.SelectedViewModel.InitAnchor = pt;
                if (selectChanged != null) selectChanged(new object(),model.Path);
            }
        }

        /// <summary>
        /// 部材図をクリックした位置から基準位置を決める。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void viewGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.BihinListBox.SelectedIndex == -1) return;

            Grid g = (Grid)sender;
            Point p = e.MouseDevice.GetPosition(g);
            // div9 maps the click position in the preview to a PosType.
            CadElement.PosType pt = (CadElement.PosType)bihinView.div9(p);
            setPosTypeToModel(pt);
            if (SelectMode)
            {
                //falg+,-で各PosTypeのaが立つことを考慮して、ハイライト位置を更新
                if (FlipVm.FlipHorizontal == false || FlipVm.FlipVertical == false)
                {
                    if (FlipVm.FlipHorizontal == false && FlipVm.FlipVertical == false)
                    {

                    }
                    else
                    {
                        // When editing with exactly one flip on, the anchor is flipped
                        // horizontally before it is shown in the settings panel.
                        pt = pt.flipH();
                    }
                }
                //設定パネルにも表示
                PosTypeVm.PosType = pt;
            }
            else
            {
                PosTypeVm.SetViewPosType(pt, FlipVm.FlipHorizontal, FlipVm.FlipVertical);
            }
        }
        private void ButtonClass_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The class button's Tag holds the class id, and 0 means all classes.
            int Classid = System.Convert.ToInt32(((RadioButton)sender).Tag);
            ViewModel.SelectedClassid = Classid;
            bool Kaidan = false;
            SetBihinList(Kaidan);

            //部材配置時は部材選択しないと変更されないように，備品選択の時はクリック時に実行（部材配置OFF）
            if (SelectMode == false && bihinView != null)
            {
                if (selectChanged != null) selectChanged(new object(), null);
                bihinView.Visibility = Visibility.Hidden;
            }

        }
    }
}

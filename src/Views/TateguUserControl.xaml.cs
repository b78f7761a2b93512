/*
 * Code-behind for the fitting panel. It filters fittings by group type, plate count and option
 * flags held in the view model, rebuilds a list box of thumbnail rows from ViewModel.TateguLists,
 * and previews the selected entry. Every option handler adjusts view-model state and then calls
 * SetTateguList, which redraws the rows and, outside select mode, picks the selection itself.
 * SetSelectData takes a fitting placed in the drawing, copies its flags into the view model, turns
 * on select mode and selects the matching row. Rows are added in the same order as TateguLists, so
 * a row index is also an index into that list.
 */
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace IxbeZo.Views
{
    public partial class TateguUserControl : UserControl
    {
        /// <summary>
        /// This is the only instance, because the constructor is private; it is built on first use
        /// of the type, which runs Initialize and touches the view model at that moment.
        /// </summary>
        private static TateguUserControl instance = new TateguUserControl();
        public static TateguUserControl Instance { get { return instance; } }

        //Public プロパティ。
        public string Title { get; set; }
        /// <summary>
        /// When true, a user selection is reported through ViewModel.dataChanged, and SetTateguList
        /// leaves the selection alone; SetSelectData sets it to true.
        /// </summary>
        public bool SelectMode { get; set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        private TateguUserControl()
        {
            this.InitializeComponent();
            this.Initialize();
        }

        /// <summary>
        /// 表示初期化時に実施すること
        /// </summary>
        public void Initialize()
        {
            this.Title = "建具";
            // The view model is prepared first; SetMadoOptions then sets the default group
            // Hikitigai and builds the list.
            ViewModel.Initialize();
            SetMadoOptions(TateguGroupType.Hikitigai);
        }

        /// <summary>
        /// 建具リスト 選択時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TateguListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            // Clearing Items in SetTateguList raises this event with no selected item, and this
            // check keeps that rebuild from changing the view model.
            if (listBox.SelectedItem == null)
            {
                return;
            }

            int index = listBox.SelectedIndex;

            // The row index is used directly in TateguLists, which holds because SetTateguList
            // adds exactly one row per entry, in the same order.
            TateguList tateguList = ViewModel.TateguLists.ElementAt(index);
            ViewModel.SelectedTateguList = tateguList;

            if (SelectMode)
            {
                // The change is reported only in select mode, so the selection SetTateguList makes
                // outside select mode is not reported.
                ViewModel.dataChanged?.Invoke(ViewModel);
            }

            preview();
        }

        /// <summary>
        /// 図面上の建具データを選択状態に反映
        /// </summary>
        /// <param name="cadTategu"></param>
        public void SetSelectData(CadTategu cadTategu)
        {
            // Nothing changes unless the list box exists and already has a selected row, the
            // fitting has a nonzero tateguId, and that id matches a Seq in the user fitting list.
            if (TateguListBox == null)
            {
                return;
            }
            if (TateguListBox.SelectedItem == null)
            {
                return;
            }
            if (cadTategu.tateguId == 0)
            {
                return;
            }

            TateguList tateguList = SettingsStorage.Instance.UserTateguList.Where(x => x.Seq == cadTategu.tateguId).FirstOrDefault();

            if (tateguList == null)
            {
                return;
            }

            // Select mode is turned on before the rebuild below, so SetTateguList does not replace
            // the selection with its own pick.
            SelectMode = true;
            ViewModel.CadTategu = cadTategu;

            // The placed fitting's flags overwrite the filter options: isFrame maps to the wall
            // option and isUpside to the dashed-line option.
            ViewModel.IsCheckedAmado = cadTategu.isAmado;
            ViewModel.IsCheckedCenter = cadTategu.isCenter;
            ViewModel.IsCheckedKousi = cadTategu.isKousi;
            ViewModel.IsCheckedWall = cadTategu.isFrame;
            ViewModel.IsCheckedDashLine = cadTategu.isUpside;

            // Group_id is cast straight to the group type; a value outside the four cases below
            // leaves every group button as it was.
            ViewModel.TateguType = (TateguGroupType)tateguList.Group_id;

            switch (ViewModel.TateguType)
            {
                case TateguGroupType.Hikitigai:
                    // Setting IsChecked in code raises Checked but not Click, so
                    // ButtomMadoType_Click and its option reset do not run here.
                    Hikitigai.IsChecked = true;
                        break;
                case TateguGroupType.Door:
                    Door.IsChecked = true;
                        break;
                case TateguGroupType.Orido:
                    Orido.IsChecked = true;
                        break;
                case TateguGroupType.Etc:
                    Etc.IsChecked = true;
                        break;
            }

            all.IsChecked = true;
            // A plate count of 0 with the all button checked removes the plate-count filter, as in
            // the Etc case of ButtomMadoType_Click.
            ViewModel.NumOfPlate = 0;
            SetTateguList();
           // The selection is set after the rebuild. The loop finds the entry's row by Seq, and
           // setting SelectedIndex raises TateguListBox_SelectionChanged, which reports the change
           // and redraws the preview. If the entry is missing from the filtered list, no row is
           // selected.
           ViewModel.SelectedTateguList = tateguList;
            for (int i = 0; i < ViewModel.TateguLists.Count; i++)
            {
                TateguList tg = ViewModel.TateguLists[i];
                if (ViewModel.SelectedTateguList.Seq == tg.Seq)
                {
                    TateguListBox.SelectedIndex = i;
                    TateguListBox.ScrollIntoView(TateguListBox.SelectedItem);
                        break;
                }
            }
        }

        /// <summary>
        /// 雨戸チェックボタン操作時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAmado_Click(object sender, RoutedEventArgs e)
        {
            // Amado and Kousi are exclusive: checking one while the other is checked unchecks the
            // other before the list is rebuilt.
            if (buttonKousi.IsChecked.Value)
            {
                if (buttonAmado.IsChecked.Value)
                {
                    buttonKousi.IsChecked = false;
                }
            }
            SetTateguList();
        }

        /// <summary>
        /// 格子チェックボタン操作時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonKousi_Click(object sender, RoutedEventArgs e)
        {
            // This applies the same exclusion as buttonAmado_Click, from the Kousi side.
            if (buttonAmado.IsChecked.Value)
            {
                if (buttonKousi.IsChecked.Value)
                {
                    buttonAmado.IsChecked = false;
                }
            }

            SetTateguList();
        }

        /// <summary>
        /// 窓種別 選択時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtomMadoType_Click(object sender, RoutedEventArgs e)
        {
            RadioButton button = (RadioButton)sender;
            // The button Tag must hold a TateguGroupType. Door and Orido default to one plate,
            // Hikitigai to two, and Etc or any other value to all plates (0), before the options
            // are reset.
            switch ((TateguGroupType)button.Tag)
            {
                case TateguGroupType.Door:
                case TateguGroupType.Orido:
                    one.IsChecked = true;
                    ViewModel.NumOfPlate = 1;
                    break;
                case TateguGroupType.Hikitigai:
                    two.IsChecked = true;
                    ViewModel.NumOfPlate = 2;
                    break;
                case TateguGroupType.Etc:
                default:
                    all.IsChecked = true;
                    ViewModel.NumOfPlate = 0;
                    break;
            }
            SetMadoOptions((TateguGroupType)button.Tag);
        }

        /// <summary>
        /// 窓種類に応じた初期化を実行
        /// </summary>
        /// <param name="type"></param>
        private void SetMadoOptions(TateguGroupType type)
        {
            // Wall is switched on and center and dashed line off for every group; Amado and Kousi
            // are kept only for Hikitigai.
            ViewModel.IsCheckedWall = true;
            ViewModel.IsCheckedCenter = false;
            ViewModel.IsCheckedDashLine = false;
            if (type != TateguGroupType.Hikitigai)
            {
                ViewModel.IsCheckedAmado = false;
                ViewModel.IsCheckedKousi = false;
            }

            ViewModel.TateguType = type;

            SetTateguList();
        }

        /// <summary>
        /// 枚数に応じた初期化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPlateNum_Click(object sender, RoutedEventArgs e)
        {
            RadioButton button = (RadioButton)sender;
            // The Tag text must be an integer such as "2"; a non-numeric tag makes int.Parse
            // throw.
            ViewModel.NumOfPlate = int.Parse(button.Tag.ToString());

            SetTateguList();
        }

        /// <summary>
        /// 枠、中心、点線表示のクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // A flag change only needs the list rebuilt and the preview redrawn.
            SetTateguList();
        }



        /// <summary>
        /// 建具一覧を絞り込む
        /// </summary>
        public void SetTateguList()
        {
            // ViewModel.SetTategu runs first, and the rows below are built from TateguLists after
            // it returns.
            ViewModel.SetTategu();
            TateguListBox.Items.Clear();
            double width = 0;
            double height = 45;
            // The text width is the box width less 65, so 300 gives 235. A box narrower than 65
            // gives 0, and the text block's MinWidth of 120 then applies.
            if (TateguListBox.ActualWidth >= 65)
            {
                width = TateguListBox.ActualWidth - 65;
            }

            foreach (TateguList tateguList in ViewModel.TateguLists)
            {
                TateguView tategu = new TateguView();
                this.SetTateguView(tategu, tateguList.Seq);
                Canvas panel = tategu;
                // Each thumbnail is a 45 by 45 square, clipped to that size and drawn with the
                // current option flags, with the name placed 60 to its right.
                panel.Height = height;
                panel.Width = height;
                panel.Clip = new RectangleGeometry(new Rect(0, 0, height, height)); //この範囲のみ表示される

                Canvas stackPanel = new Canvas();
                stackPanel.Height = height;
                stackPanel.Children.Add(panel);
                Border border = new Border { BorderBrush = null, Height = height};
                TextBlock textblock = new TextBlock { 
                                                        Text = tateguList.Tategu_name, 
                                                        TextWrapping = TextWrapping.Wrap, 
                                                        VerticalAlignment=VerticalAlignment.Center,
                                                        Width = width,
                                                        MinWidth = 120
                };
                border.Child = textblock;
                Canvas.SetLeft(border, 60);
                stackPanel.Children.Add(border);

                TateguListBox.Items.Add(stackPanel);
            }

            if (!SelectMode)
            {
                // Outside select mode, the previous selection is kept if it is still in the list.
                // Otherwise the first entry is used. An empty list leaves nothing selected.
                int seletedIndex = -1;
                if (ViewModel.SelectedTateguList != null)
                {
                    for (int i = 0; i < ViewModel.TateguLists.Count; i++)
                    {
                        TateguList tg = ViewModel.TateguLists[i];
                        if (ViewModel.SelectedTateguList.Seq == tg.Seq)
                        {
                            seletedIndex = i;
                            break;
                        }
                    }
                }
                // With an empty list the index stays -1, and ElementAtOrDefault(-1) returns null,
                // which clears SelectedTateguList.
                seletedIndex = seletedIndex < 0 && ViewModel.TateguLists.Count > 0 ? 0 : seletedIndex;
                // Setting SelectedIndex raises TateguListBox_SelectionChanged, which sets the same
                // selection and redraws the preview.
                TateguListBox.SelectedIndex = seletedIndex;
                ViewModel.SelectedTateguList = ViewModel.TateguLists.ElementAtOrDefault(seletedIndex);
            }
            // In select mode, this preview uses whatever selection was held before the rebuild.
            preview();
        }
        #region プレビュー関連処理

        /// <summary>
        /// プレビュー画像表示
        /// </summary>
        private void preview()
        {
            //選択された建具のみのプレビューさせている
            if (ViewModel.SelectedTateguList != null)
            {
                // TateguView here is the named preview element, not a new view, and it is redrawn
                // with the current option flags.
                this.SetTateguView(TateguView, ViewModel.SelectedTateguList.Seq);
            }
        }

        /// <summary>
        /// プレビュー画像表示
        /// </summary>
        /// <param name="view"></param>
        /// <param name="seq"></param>
        private void SetTateguView(TateguView view, int seq)
        {
            // The flags are copied before showTategu, so the drawing uses the current options.
            view.IsCheckedAmado = ViewModel.IsCheckedAmado;
            view.IsCheckedKousi = ViewModel.IsCheckedKousi;
            view.IsCheckedCenter = ViewModel.IsCheckedCenter;
            view.IsCheckedWall = ViewModel.IsCheckedWall;
            view.IsCheckedDashLine = ViewModel.IsCheckedDashLine;

            view.showTategu(seq);
        }
        #endregion プレビュー関連処理
    }
}

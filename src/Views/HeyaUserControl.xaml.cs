/*
 * A single shared panel for entering rooms. Radio buttons choose rectangle, polygon or arc input,
 * tabs decide which room list ViewModel loads, and the list box shows each room with a color or
 * image sample and its name. Picking an input method or a room raises the static inputFormChanged
 * event with the current method, so listeners get the method together with any room set through
 * ViewModel.SetHeyaInfo.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using IxbeZo.Utils;
using IxbeZo.ViewModels;

namespace IxbeZo.Views
{
    /// <summary>
    /// HeyaUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HeyaUserControl : UserControl
    {
        /// <summary>
        /// 部屋の入力方法の変更の通知内容
        /// </summary>
        public class FormSelectArgs : EventArgs
        {
            /// <summary>
            /// 部屋の入力方法（矩形・多角形・円弧）
            /// </summary>
            public enum selectType
            {
                /// <summary>
                /// The order must match FormRadios, since an enum value is used as an index into it
                /// and an index is cast back to the enum.
                /// </summary>
                RECT, POLY, ARC
            }

            public selectType FormType { get; set; }

            public FormSelectArgs(selectType type)
            {
                this.FormType = type;
            }
        }

        public string Title { get; set; }

        public delegate void formSelectHandler(object sender, FormSelectArgs fsa);
        /// <summary>
        /// 入力方法か部屋の種類を選んだときの通知（全インスタンス共通）
        /// </summary>
        public static event formSelectHandler inputFormChanged;

        /// <summary>
        /// 入力方法のラジオボタン（selectTypeの順）
        /// </summary>
        private RadioButton[] FormRadios;
        /// <summary>
        /// Kept so that a room pick can report the last chosen input method.
        /// </summary>
        private FormSelectArgs.selectType formType = FormSelectArgs.selectType.RECT;

        /// <summary>
        /// お気に入りのタブ
        /// </summary>
        private const int FavoriteTabIndex = 2;

        /// <summary>
        /// パネルは一つだけで、最初に作っておく
        /// </summary>
        private static HeyaUserControl instance = new HeyaUserControl();

        private HeyaUserControl()
        {
            this.InitializeComponent();

            this.Title = "部屋";
            // Built after InitializeComponent, which creates the named radio buttons.
            FormRadios = new RadioButton[] { RadioRect, RadioPoly, RadioArc };
            SetHeyaListBox();
        }

        public static HeyaUserControl Instance
        {
            get { return HeyaUserControl.instance; }
        }

        /// <summary>
        /// 入力方法の表示を初期化
        /// </summary>
        public void InitializeInput(FormSelectArgs.selectType type)
        {
            this.formType = type;
            // Setting IsChecked in code does not raise Click, so no inputFormChanged is sent here.
            FormRadios[(int)type].IsChecked = true;
        }

        /// <summary>
        /// 部屋の一覧を読み直す（部屋の設定を変えたとき）
        /// </summary>
        public void ReloadHeyaList()
        {
            // The flag is true only when TabIndex equals FavoriteTabIndex (2).
            ViewModel.SetHeyaList(ViewModel.TabIndex == FavoriteTabIndex);
            SetHeyaListBox();
        }

        private void FormRadio_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's position in FormRadios gives the input method.
            this.formType = (FormSelectArgs.selectType)Array.IndexOf(FormRadios, sender);
            inputFormChanged?.Invoke(this, new FormSelectArgs(this.formType));
        }

        private void HeyaTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 一覧の選択の変更も通るので、タブの変更だけを扱う
            if (e.Source != this.HeyaTabControl) return;
            ReloadHeyaList();
        }

        private void HeyaListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items in SetHeyaListBox sets the index to -1, which is ignored here.
            if (HeyaListBox.SelectedIndex < 0) return;

            // 一覧の項目とHeyaViewListは同じ順に作ってある
            ViewModel.SetHeyaInfo(ViewModel.HeyaViewList[HeyaListBox.SelectedIndex]);
            // The current input method is sent again so listeners get it along with the new room.
            inputFormChanged?.Invoke(this, new FormSelectArgs(this.formType));
        }

        /// <summary>
        /// 部屋の一覧を表示（色か画像の見本と名前）
        /// </summary>
        private void SetHeyaListBox()
        {
            // 画面を作っている途中でタブが選ばれたときは、一覧がまだ無い
            if (HeyaListBox == null) return;
            HeyaListBox.Items.Clear();
            foreach (HeyaListViewModel model in ViewModel.HeyaViewList)
            {
                // The rectangle and the image share the 24×16 cell; each model's visibilities
                // decide which one shows.
                Grid sample = new Grid() { Width = 24, Height = 16, Margin = new Thickness(2) };
                sample.Children.Add(new Rectangle()
                {
                    Fill = model.Color,
                    Stroke = Brushes.Gray,
                    Visibility = model.ColorVisibility,
                });
                // 画像のパスはデータフォルダからの相対パス
                string path = string.IsNullOrEmpty(model.Room.Image_path) ? null : System.IO.Path.Combine(CommonUtils.GetDataDirectoryPath(), model.Room.Image_path);
                // An empty image path or a missing file leaves the image without a source, so the
                // cell shows nothing there.
                sample.Children.Add(new Image()
                {
                    Source = (path != null && File.Exists(path)) ? new BitmapImage(new Uri(path)) : null,
                    Stretch = Stretch.UniformToFill,
                    Visibility = model.ImageVisibility,
                });

                StackPanel item = new StackPanel() { Orientation = Orientation.Horizontal };
                item.Children.Add(sample);
                item.Children.Add(new TextBlock() { Text = model.Room.Room_disp_name, VerticalAlignment = VerticalAlignment.Center });
                HeyaListBox.Items.Add(item);
            }
        }
    }
}

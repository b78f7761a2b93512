/*
 * Code-behind for a room floor panel that edits hatching style, fill and hatching colours,
 * gradation and opacity, and pushes each change to its view model. Two colour pickers share one
 * colour handler that routes by picker type, and the fill picker also reports transparency and
 * gradation. SetFloorData loads an existing floor into the panel with the view model's
 * changeFloorDelegate detached, then attaches the caller's delegate, so later edits call it back
 * with the view model. The fill picker's Loaded handler copies the view model's fill colour,
 * opacity and gradation into that picker.
 */
namespace IxbeZo.Custom
{
    using IxbeZo.Utils;
    using IxbeZo.Views.Dialog.ColorPicker;
    using IxbeZo.Views.Info;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// HeyaFloorController.xaml の相互作用ロジック
    /// </summary>
    public partial class HeyaFloorController : UserControl
    {
        /// <summary>
        /// Copied into the view model's IsInput when the control loads, so it has to be set before
        /// Loaded.
        /// </summary>
        public bool isInput { get; set; }

        public HeyaFloorController()
        {
            InitializeComponent();

            //床スタイル一覧作成
            DrawUtils.CreateHatchingStyle(HeyaFloorStyleComboBox, 3.0, true);

            this.HeyaFloorFillColorPicker.changeColorDelegate = new ColorPickerControlView.ChangeColorDelegate(this.ColorPicker_ChangeColor);
            this.HeyaFloorStyleFillColorPicker.changeColorDelegate = new ColorPickerControlView.ChangeColorDelegate(this.ColorPicker_ChangeColor);

            this.HeyaFloorFillColorPicker.changeTransparencyDelegate = new ColorPickerControlView.ChangeTransparencyDelegate(this.HeyaFloorColorPicker_Changetransparency);
            this.HeyaFloorFillColorPicker.changeGrdStyleDelegate = new ColorPickerControlView.ChangeGrdStyleDelegate(this.HeyaFloorColorPicker_ChangeGradation);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsInput = this.isInput;
        }

        /// <summary>
        /// 部屋の床データのセット
        /// </summary>
        public void SetFloorData(HatchingStyleType hatchingStyle, GradationStyleType gradationStyle, Brush fillcolor, Brush gridColor, double opcity, HeyaFloorControllerViewModel.ChangeFloorDelegate changeFloor)
        {
            // Detaching first keeps the selection change and the setters below, which each invoke
            // changeFloorDelegate, from calling anyone with a half-loaded floor.
            this.ViewModel.changeFloorDelegate = null;

            // Items are the Viewboxes built by CreateHatchingStyle, each tagged with its
            // HatchingStyleType; if none matches, the current selection and HeyaFloorStyle stay as
            // they were.
            foreach (Viewbox box in HeyaFloorStyleComboBox.Items)
            {
                if (((HatchingStyleType)box.Tag) == hatchingStyle)
                {
                    this.HeyaFloorStyleComboBox.SelectedItem = box;
                    break;
                }
            }

            this.ViewModel.HeyaFloorGradStyle = gradationStyle;
            this.ViewModel.HeyaFloorFillColor = fillcolor;
            this.ViewModel.HeyaFloorStyleColor = gridColor;
            this.ViewModel.HeyaColorOpacity = opcity;

            //セットアップ時なのでちゃんと表示させるためにセット
            this.ViewModel._HeyaColorOpacity = this.ViewModel.HeyaColorOpacity;

            this.ViewModel.changeFloorDelegate = changeFloor;
        }

        private void ColorPicker_ChangeColor(object sender)
        {
            var colorPicker = (ColorPickerControlView)sender;

            // Fill types set the fill colour, line, font and label types set the hatching colour,
            // and other types are ignored; each handled case closes its drop-down.
            switch (colorPicker.ColorPickerType)
            {
                case ColorPickerType.FillColor:
                case ColorPickerType.FillColorEx:
                    this.ViewModel.HeyaFloorFillColor = colorPicker.CurrentColor;
                    this.HeyaFloorFillColorDropDownButton.IsDropDownOpen = false;
                    break;
                case ColorPickerType.LineColor:
                case ColorPickerType.FontColor:
                case ColorPickerType.LableColor:
                    this.ViewModel.HeyaFloorStyleColor = colorPicker.CurrentColor;
                    this.HeyaFloorStyleColorDropDownButton.IsDropDownOpen = false;
                    break;
            }
        }

        private void HeyaFloorColorPicker_Changetransparency(object sender)
        {
            var colorPicker = sender as ColorPickerControlView;

            // The picker's ratio is in tenths, e.g. 5 becomes an opacity of 0.5.
            this.ViewModel.HeyaColorOpacity = colorPicker.ViewModel.RatioOfTransparent / 10.0;

        }

        private void HeyaFloorStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = (ComboBox)sender;
            var selectedBox = (Viewbox)combobox.SelectedItem;
            this.ViewModel.HeyaFloorStyle = (HatchingStyleType)selectedBox.Tag;
        }

        private void HeyaFloorColorPicker_ChangeGradation(object sender)
        {
            var colorPicker = sender as ColorPickerControlView;

            this.ViewModel.HeyaFloorGradStyle = colorPicker.ViewModel.GrdStyle;
            this.HeyaFloorFillColorDropDownButton.IsDropDownOpen = false;
        }

        private void HeyaFloorFillColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = (ColorPickerControlViewModel)this.HeyaFloorFillColorPicker.DataContext;

            // The cast needs the fill brush to be a SolidColorBrush; opacity goes back to tenths
            // with the fraction truncated, e.g. 0.55 gives 5.
            vm.CurrentColor = ((System.Windows.Media.SolidColorBrush)ViewModel.HeyaFloorFillColor).Color;
            vm.RatioOfTransparent = (int)(ViewModel.HeyaColorOpacity * 10);
            vm.GrdStyle = ViewModel.HeyaFloorGradStyle;
        }
    }
}

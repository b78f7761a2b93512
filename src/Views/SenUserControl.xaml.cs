/*
 * A single shared line-tool panel; its only instance is created by the static field initializer
 * and reached through Instance. Choosing an input type, a color or another attribute is reported
 * according to SelectMode. When SelectMode is true, the view model's dataChanged callback is told,
 * for the selected line. When it is false, only input-type choices are announced, through the
 * static selectChanged event. The color picker sits in the ComboBoxColor drop-down, which is
 * closed after a pick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxbeZo.Views.Dialog.ColorPicker;
using IxbeZo.Views.Info;

namespace IxbeZo.Views
{
    /// <summary>
    /// SenUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SenUserControl : UserControl
    {
        public string Title { get; set; }
        /// <summary>
        /// 選択した線を編集しているときtrue（変更は dataChanged で選択中の線へ通知する）
        /// </summary>
        public bool SelectMode { get; set; }

        public delegate void formSelectHandler(object sender, LineInputType inputType);
        /// <summary>
        /// 入力の種類を選んだときの通知（全インスタンス共通）
        /// </summary>
        public static event formSelectHandler selectChanged;

        /// <summary>
        /// Kept so SetInputEnabled can switch all six input buttons in one loop.
        /// </summary>
        private RadioButton[] InputRadio;

        /// <summary>
        /// パネルは一つだけで、最初に作っておく
        /// </summary>
        private static SenUserControl instance = new SenUserControl();

        private SenUserControl()
        {
            this.InitializeComponent();

            this.ColorPicker.closeDelegate = new ColorPickerControlView.CloseDelegate(ColorPicker_Closing);
            this.ColorPicker.changeColorDelegate = new ColorPickerControlView.ChangeColorDelegate(ColorPicker_ChangeColor);

            this.Title = "線";

            InputRadio = new RadioButton[] { RadioSen, RadioRenzoku, RadioKukei, RadioPoly, RadioArc, RadioCircle };
        }

        public static SenUserControl Instance
        {
            get { return SenUserControl.instance; }
        }

        /// <summary>
        /// 入力表示器の活性・非活性
        /// </summary>
        public void SetInputEnabled(bool isEnabled)
        {
            foreach (RadioButton radio in InputRadio)
            {
                radio.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// 色選択の色を線の色にそろえる
        /// </summary>
        public void InitializeColorPickerBrush()
        {
            // A new brush is built from the view model's LineColor, so the picker shows the line's
            // color even if it was changed without the picker.
            this.ColorPicker.CurrentColor = new SolidColorBrush(this.ViewModel.LineColor);
        }

        private void InputRadio_Click(object sender, RoutedEventArgs e)
        {
            // Each input radio button carries its LineInputType in Tag.
            this.ViewModel.InputType = (LineInputType)((RadioButton)sender).Tag;

            if (this.SelectMode)
            {
                // 変更した線の編集画面に変更を通知
                this.ViewModel.dataChanged?.Invoke(this.ViewModel);
            }
            else
            {
                // 線の入力画面に変更を通知
                selectChanged?.Invoke(sender, this.ViewModel.InputType);
            }
        }

        private void ColorPicker_Closing(object sender)
        {
            if (this.ComboBoxColor.IsDropDownOpen)
            {
                this.ComboBoxColor.IsDropDownOpen = false;
            }
        }

        private void ColorPicker_ChangeColor(object sender)
        {
            this.ViewModel.LineColor = ((ColorPickerControlView)sender).CurrentColor.Color;
            // The drop-down is closed after every pick, whatever the mode.
            this.ComboBoxColor.IsDropDownOpen = false;

            if (this.SelectMode)
            {
                this.ViewModel.dataChanged?.Invoke(this.ViewModel);
            }
        }

        private void Attribute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 太さ・線種は入力中の線が作るときに読むので、選択中の線の編集のときだけ通知する
            if (this.SelectMode)
            {
                this.ViewModel.dataChanged?.Invoke(this.ViewModel);
            }
        }
    }
}

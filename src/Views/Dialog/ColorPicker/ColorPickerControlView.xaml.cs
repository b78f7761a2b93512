/*
 * Lets the user pick a color from a fixed palette, set transparency and choose a gradation. The
 * choice is kept in ViewModel, and each change is reported through four public delegate fields
 * that callers assign. Palette buttons are built once in the constructor. The transparency and
 * gradation controls are shown or hidden on Loaded according to ColorPickerType, so that property
 * must be set before the control loads. A palette click replaces any gradation with
 * GradationStyleType.Non, and transparency and gradation changes must pass a plan check before
 * their delegate is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;

namespace IxbeZo.Views.Dialog.ColorPicker
{
    /// <summary>
    /// ColorPickerControlView.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorPickerControlView : UserControl
    {
        public delegate void CloseDelegate(object sender);
        public delegate void ChangeColorDelegate(object sender);
        public delegate void ChangeTransparencyDelegate(object sender);
        public delegate void ChangeGrdStyleDelegate(object sender);

        /// <summary>
        /// 閉じるボタンを押したときの通知先
        /// </summary>
        public CloseDelegate closeDelegate;
        /// <summary>
        /// 色を選んだときの通知先
        /// </summary>
        public ChangeColorDelegate changeColorDelegate;
        /// <summary>
        /// 透明度を変えたときの通知先
        /// </summary>
        public ChangeTransparencyDelegate changeTransparencyDelegate;
        /// <summary>
        /// グラデーションを変えたときの通知先
        /// </summary>
        public ChangeGrdStyleDelegate changeGrdStyleDelegate;

        /// <summary>
        /// 色を何に使うか（透明度・グラデーションの表示を決める）
        /// </summary>
        public ColorPickerType ColorPickerType { get; set; }

        /// <summary>
        /// 選択中の色
        /// </summary>
        public SolidColorBrush CurrentColor
        {
            // Builds a new brush from the color held in ViewModel on every read, so changing the
            // returned brush does not change the selection.
            get { return new SolidColorBrush(ViewModel.CurrentColor); }
            // Only the brush's Color is kept; a null value throws NullReferenceException.
            set { ViewModel.CurrentColor = value.Color; }
        }

        /// <summary>
        /// 色見本
        /// </summary>
        private static readonly string[] PaletteColors = new string[]
        {
            "#FF000000", "#FF993300", "#FF333300", "#FF003300", "#FF003366", "#FF000080", "#FF333399", "#FF333333",
            "#FF800000", "#FFFF6600", "#FF808000", "#FF008000", "#FF008080", "#FF0000FF", "#FF666699", "#FF808080",
            "#FFFF0000", "#FFFF9900", "#FF99CC00", "#FF339966", "#FF33CCCC", "#FF3366FF", "#FF800080", "#FF969696",
            "#FFFF00FF", "#FFFFCC00", "#FFFFFF00", "#FF00FF00", "#FF00FFFF", "#FF00CCFF", "#FF993366", "#FFC0C0C0",
            "#FFFF99CC", "#FFFFCC99", "#FFFFFF99", "#FFCCFFCC", "#FFCCFFFF", "#FF99CCFF", "#FFCC99FF", "#FFFFFFFF",
        };

        public ColorPickerControlView()
        {
            InitializeComponent();

            // Each of the 40 codes becomes a 20×20 button, and the parsed Color goes into Tag so
            // ColorButton_Click can read it back without parsing the string again.
            foreach (string code in PaletteColors)
            {
                Color color = (Color)ColorConverter.ConvertFromString(code);
                Button button = new Button()
                {
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(1),
                    Background = new SolidColorBrush(color),
                    Tag = color,
                };
                button.Click += ColorButton_Click;
                this.PalettePanel.Children.Add(button);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 透明度は塗り色と文字色、グラデーションは塗り色のときだけ選べる
            bool isFill = this.ColorPickerType == ColorPickerType.FillColor || this.ColorPickerType == ColorPickerType.FillColorEx;
            // Example: FontColorEx shows the transparency panel but hides the gradation button;
            // any type other than FillColor, FillColorEx and FontColorEx hides both.
            this.TransparencyPanel.Visibility = (isFill || this.ColorPickerType == ColorPickerType.FontColorEx) ? Visibility.Visible : Visibility.Collapsed;
            this.ButtonGradation.Visibility = isFill ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentColor = (Color)((Button)sender).Tag;
            // The color notification goes out before the gradation reset below, so listeners see
            // the new color before the style change.
            changeColorDelegate?.Invoke(this);

            // 単色を選んだらグラデーションはやめる
            if (changeGrdStyleDelegate != null && ViewModel.GrdStyle != GradationStyleType.Non)
            {
                // Runs only when a gradation listener is assigned and a gradation is set; with no
                // listener the stored style stays as it was.
                ViewModel.GrdStyle = GradationStyleType.Non;
                changeGrdStyleDelegate(this);
            }
        }

        /// <summary>
        /// Handles the left button release, so dragging the slider sends nothing and one
        /// notification goes out per release.
        /// </summary>
        private void SliderTransparent_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 透明度を使えない契約では、ViewModelの透明度が戻されて通知しない
            if (!AppStorage.Instance.Plan.CheckPlan(Plan.CheckType.fontTransparency, ViewModel))
            {
                return;
            }
            changeTransparencyDelegate?.Invoke(this);
        }

        private void ButtonGradation_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the current color and is owned by the window that hosts this
            // control.
            GradationDetailDialog dialog = new GradationDetailDialog(ViewModel.CurrentColor)
            {
                Owner = Window.GetWindow(this)
            };
            dialog.DialogResultEvent += (s, args) =>
            {
                // The event args are cast to GradationDialogEventArgs, so the dialog must raise
                // that type.
                GradationDialogEventArgs result = (GradationDialogEventArgs)args;
                if (result.DialogResult == DialogResult.OK)
                {
                    // The style is stored before the plan check so CheckPlan can see the chosen
                    // style in ViewModel; when the check fails it is set back to Non and no
                    // listener is told.
                    ViewModel.GrdStyle = result.GrdStyle;
                    // グラデーションを使えない契約では単色に戻す
                    if (AppStorage.Instance.Plan.CheckPlan(Plan.CheckType.gradation, ViewModel))
                    {
                        changeGrdStyleDelegate?.Invoke(this);
                    }
                    else
                    {
                        ViewModel.GrdStyle = GradationStyleType.Non;
                    }
                }
                // The handler closes the dialog whatever the result, which ends the ShowDialog
                // call below.
                dialog.Close();
            };
            // Blocks until the dialog closes.
            dialog.ShowDialog();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // The control does not hide itself; closing is left to whoever assigned closeDelegate.
            closeDelegate?.Invoke(this);
        }
    }
}

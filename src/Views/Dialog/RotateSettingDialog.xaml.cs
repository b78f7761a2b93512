/*
 * Dialog for entering a rotation value, either typed or picked from preset labels whose Tag holds
 * the text. The caller sets RotateValue, closeDelegate and an owning MainWindow before showing it,
 * and a positive RotateValue is prefilled and selected. OK parses the text into RotateValue and
 * invokes closeDelegate before closing, while Cancel closes without doing either. Any close in the
 * normal state saves the position, which serves as the default placement the next time the dialog
 * loads.
 */
using System.Windows;
using IxbeZo.Utils;
using IxbeZo.Views;
using System.Windows.Input;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// RotateSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class RotateSettingDialog : Window
    {
        public int RotateValue { get; set; }

        public CloseDelegate closeDelegate;
        public delegate void CloseDelegate(object sender);

        public RotateSettingDialog()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeVariable();
            this.TextBoxRotate.SelectAll();
            this.TextBoxRotate.Focus();
            // オーナーのCadViewを基準に画面位置を決定
            MainWindow mainWindow = this.Owner as MainWindow;
            Point defaultPoint = new Point(Properties.Settings.Default.Window_RotateSettingDialog_Left, Properties.Settings.Default.Window_RotateSettingDialog_Top);
            Point point = CommonUtils.GetWindowPoint(mainWindow.CadView, defaultPoint);
            this.Left = point.X;
            this.Top = point.Y;
        }

        private void InitializeVariable()
        {
            // A zero or negative value leaves the box unchanged, so 0 is never prefilled.
            if (this.RotateValue > 0)
            {
                this.TextBoxRotate.Text = this.RotateValue.ToString();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                Properties.Settings.Default.Window_RotateSettingDialog_Left = Left;
                Properties.Settings.Default.Window_RotateSettingDialog_Top = Top;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// キャンセルボタンクリックでの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OK ボタンクリックでの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;
            // Text that is not an integer, including an empty box, sets 0. Negative values such as
            // "-90" parse and pass through unchanged.
            if (int.TryParse(this.TextBoxRotate.Text, out value))
            {
                this.RotateValue = value;
            }
            else
            {
                this.RotateValue = 0;
            }
            if (this.closeDelegate != null)
            {
                this.closeDelegate(this);
            }
            this.Close();
        }

        private void Rotate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a Label whose Tag is a string. The tag replaces the box text and
            // is parsed only when OK is pressed.
            string tag = (string)((System.Windows.Controls.Label)sender).Tag;
            // 回転の値を設定
            this.TextBoxRotate.Text = tag;
        }
    }
}

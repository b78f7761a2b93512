/*
 * Dialog that asks for the real length between two selected points, prefilling it from LengthValue
 * and showing Module in its prompt. The caller sets LengthValue, Module, closeDelegate and an
 * owning MainWindow before showing it. OK parses the text into LengthValue and invokes
 * closeDelegate before closing. Cancel closes without doing either, so the callback firing is the
 * only sign that the user confirmed.
 */
using IxbeZo.Properties;
using IxbeZo.Utils;
using IxbeZo.Views;
using System.Windows;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// ImageSizeCorrection.xaml の相互作用ロジック
    /// </summary>
    public partial class ImageSizeCorrection : Window
    {
        public int LengthValue { get; set; }
        public double Module { get; set; }

        /// <summary>
        /// Called with this window on OK only, while the window is still open.
        /// </summary>
        public CloseDelegate closeDelegate;
        public delegate void CloseDelegate(object sender);

        public ImageSizeCorrection()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// OK ボタンクリックでの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;
            // Text that is not an integer, such as "12a" or an empty box, yields 0, so the caller
            // sees 0 for unusable input.
            if (int.TryParse(this.TextBoxLength.Text, out value))
            {
                this.LengthValue = value;
            }
            else
            {
                this.LengthValue = 0;
            }
            if (this.closeDelegate != null)
            {
                this.closeDelegate(this);
            }
            this.Close();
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeVariable();
            this.TextBoxLength.SelectAll();
            this.TextBoxLength.Focus();
            this.LabelDialog.Content = string.Format("選択した2点の長さを指定してください\n\n現在 モジュール設定（半間）は {0} mmです。\n選択した2点の長さを {1} の倍数で指定してください。", this.Module, this.Module);
            // オーナーのCadViewを基準に画面位置を決定
            MainWindow mainWindow = this.Owner as MainWindow;
            // Uses the rotate dialog's saved position as the fallback point, and this window
            // writes no position back on close.
            Point defaultPoint = new Point(Settings.Default.Window_RotateSettingDialog_Left, Settings.Default.Window_RotateSettingDialog_Top);
            Point point = CommonUtils.GetWindowPoint(mainWindow.CadView, defaultPoint);
            this.Left = point.X;
            this.Top = point.Y;
        }

        private void InitializeVariable()
        {
            if (this.LengthValue > 0)
            {
                this.TextBoxLength.Text = this.LengthValue.ToString();
            }
        }

    }
}

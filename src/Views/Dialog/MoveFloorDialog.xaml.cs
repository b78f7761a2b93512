/*
 * Deprecated dialog for choosing how a floor is moved, either upper-left or center. Loading resets
 * MoveFloorValue to Unselected. Each choice button stores its value, invokes closeDelegate and
 * closes, while Cancel closes without calling back. Every close path saves the window position to
 * settings when the window is in its normal state.
 */
using System;
using System.Windows;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using IxbeZo.Properties;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// MoveFloorDialog.xaml の相互作用ロジック
    /// </summary>
    [Obsolete("仕様変更により廃止予定", false)]
    public partial class MoveFloorDialog : Window
    {
        public MoveFloorType MoveFloorValue { get; set; }

        public CloseDelegate closeDelegate;
        public delegate void CloseDelegate(object sender);

        public MoveFloorDialog()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset on each load, so a value left from an earlier showing does not carry into this
            // one.
            this.MoveFloorValue = MoveFloorType.Unselected;
            // オーナーのCadViewを基準に画面位置を決定
            MainWindow mainWindow = this.Owner as MainWindow;
            Point defaultPoint = new Point(Settings.Default.Window_MoveFloorDialog_Left, Settings.Default.Window_MoveFloorDialog_Top);
            Point point = CommonUtils.GetWindowPoint(mainWindow.CadView, defaultPoint);
            this.Left = point.X;
            this.Top = point.Y;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A minimized or maximized window skips the save, which keeps the last normal position
            // as the next default.
            if (WindowState == WindowState.Normal)
            {
                Settings.Default.Window_MoveFloorDialog_Left = Left;
                Settings.Default.Window_MoveFloorDialog_Top = Top;
                Settings.Default.Save();
            }
        }

        private void ButtonUpperLeft_Click(object sender, RoutedEventArgs e)
        {
            this.MoveFloorValue = MoveFloorType.UpperLeft;
            if (this.closeDelegate != null)
            {
                // Runs before Close, so the callback reads the chosen value while the window is
                // still open.
                this.closeDelegate(this);
            }
            this.Close();
        }

        private void ButtonCenter_Click(object sender, RoutedEventArgs e)
        {
            this.MoveFloorValue = MoveFloorType.Center;
            if (this.closeDelegate != null)
            {
                this.closeDelegate(this);
            }
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}

/*
 * Dialog that turns a typed distance and a chosen direction into an X/Y offset. The text box
 * accepts typed digits only and refuses paste, so its text is either empty or a non-negative
 * number for int.Parse. OK fills AmountX and AmountY, sets DialogResult, invokes closeDelegate and
 * closes, so the window has to be shown with ShowDialog. Cancel just closes. Closing in the normal
 * state saves the position under the same settings keys the rotate dialog reads.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// PointMoveDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PointMoveDialog : Window
    {
        /// <summary>
        /// Offsets use screen orientation: Y grows downward, so moving up gives a negative Y.
        /// </summary>
        public int AmountX;
        public int AmountY;

        public CloseDelegate closeDelegate;

        public PointMoveDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxMove.SelectAll();
            TextBoxMove.Focus();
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
            Close();
        }

        /// <summary>
        /// OK ボタンクリックでの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // With an empty box, both amounts keep their previous values, which are 0 on a fresh
            // dialog.
            if (TextBoxMove.Text.Length != 0)
            {
                int amount = int.Parse(TextBoxMove.Text);
                // Example: 50 with upper checked gives (0, -50), and with left checked gives (-50,
                // 0). With no direction checked, the result is (0, 0).
                if (upper.IsChecked.Value)
                {
                    AmountX = 0;
                    AmountY = -(amount);
                }
                else if (right.IsChecked.Value)
                {
                    AmountX = (amount);
                    AmountY = 0;
                }
                else if (lower.IsChecked.Value)
                {
                    AmountX = 0;
                    AmountY = (amount);
                }
                else if (left.IsChecked.Value)
                {
                    AmountX = -(amount);
                    AmountY = 0;
                }
                else
                {
                    AmountX = 0;
                    AmountY = 0;
                }
            }

            DialogResult = true;
            if (closeDelegate != null)
            {
                closeDelegate(this);
            }
            Close();
        }


        private void textBoxPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Discards any text chunk that has no digit, so keystrokes such as '-' or 'a' never
            // reach the box.
            e.Handled = new Regex("[0-9]").IsMatch(e.Text) == false;
        }
        private void textBoxPrice_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = true; // ペースト拒否
        }

        public delegate void CloseDelegate(object sender);
    }
}

/*
 * Code-behind for a guide-line panel that forwards button and radio-button clicks to its view
 * model's delegates and keeps the mode radio buttons in step with the view model. The constructor
 * hooks setViewSelectMode onto the view model's setViewSelect, so any write to Mode, from a click
 * here or from elsewhere, rechecks the matching radio button. The numeric text box handlers keep
 * typed input to digits, block paste and put back 0 when the box is cleared.
 */
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxbeZo.Custom
{
    /// <summary>
    /// GuidLineController.xaml の相互作用ロジック
    /// </summary>
    public partial class GuidLineController : UserControl
    {
        public GuidLineController()
        {
            InitializeComponent();

            this.ViewModel.setViewSelect += setViewSelectMode;
        }

        private void setViewSelectMode(GuidCmdMode mode)
        {
            switch(mode)
            {
                case GuidCmdMode.draw:
                    input.IsChecked = true;
                    break;
                case GuidCmdMode.copy:
                    copy.IsChecked = true;
                    break;
                // Any other mode leaves both radio buttons unchecked.
                default:
                    input.IsChecked = false;
                    copy.IsChecked = false;
                    break;
            }

        }

        private void KabeGuidButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.kabeGuidButtonClick?.Invoke((Button)sender);
        }

        private void AllDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.allDeleteButtonClick?.Invoke((Button)sender);
        }

        private void CmdRadio_Click(object sender, RoutedEventArgs e)
        {
            var button = (RadioButton)sender;

            // The radio button's Tag must hold a GuidCmdMode; assigning Mode first fires
            // setViewSelect, and only then does the new mode go to changeModeGuidLine.
            this.ViewModel.Mode = (GuidCmdMode)button.Tag;
            this.ViewModel.changeModeGuidLine?.Invoke(this.ViewModel.Mode);
        }

        /// <summary>
        /// Setting Handled cancels the input when it holds no digit, e.g. "a" is dropped and "5"
        /// goes through.
        /// </summary>
        private void textBoxPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 入力された文字が数値であるかを確認
            e.Handled = !new Regex("[0-9]").IsMatch(e.Text);
        }

        private void textBoxPrice_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                // コピー＆ペーストを禁止
                e.Handled = true;
            }
        }

        // 消したら０にする
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textB = (TextBox)sender;

            // Writing "0" raises TextChanged again, which then stops because "0" is not blank.
            if (string.IsNullOrWhiteSpace(textB.Text)) textB.Text = "0";
        }
    }
}

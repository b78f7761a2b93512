/*
 * A WPF window that passes its button clicks and mode changes to delegates set by the caller, and
 * keeps the chosen mode in a view model. A text box on it accepts only typed digits.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using IxbeZo.Views.Info;
using System.Windows.Media.Effects;
using Microsoft.Win32;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// GuidLineCmd.xaml の相互作用ロジック
    /// </summary>
    public partial class GuidLineCmd : Window
    {
        public delegate void ButtonClick(Button btn);
        /// <summary>
        /// The owner assigns this. While it is null, button clicks do nothing because of the
        /// ?.Invoke.
        /// </summary>
        public ButtonClick buttonClick;
        public delegate void ModeCahnge(GuidCmdMode mode);
        public ModeCahnge modeCahnge;
        private GuidLineCmdViewModel VModel = new GuidLineCmdViewModel();

        public GuidLineCmd()
        {
            InitializeComponent();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = (RadioButton)sender;
            // Tag must hold a boxed GuidCmdMode, or this cast throws InvalidCastException.
            VModel.Mode= (GuidCmdMode)btn.Tag;
            modeCahnge?.Invoke((GuidCmdMode)btn.Tag);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            buttonClick?.Invoke(btn);
        }

        private void TBsepalate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is blocked unless it contains a digit, so "a" is rejected and "5" passes.
            e.Handled = !(new Regex("[0-9]")).IsMatch(e.Text);
        }

        private void TBsepalat_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste is blocked because pasted text never reaches the PreviewTextInput digit check.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
    }
}

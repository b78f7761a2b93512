/*
 * Provides an attached bool property for a TextBox that limits input to integers with an optional
 * leading minus. Setting it to true hooks three handlers: one for key presses, one for typed text
 * and one for pasting; setting it to false unhooks them. Keys other than digits, number-pad
 * digits, Delete, BackSpace, Tab and the minus keys are marked handled. Pasted text replaces the
 * whole content only when it parses as an int.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxbeZo.Utils {
    /// <summary>
    /// TextBox用部品
    /// </summary>
    public class TextBoxBehaviors {
        /// <summary>
        /// Matches an optional leading minus followed by zero or more digits, so "", "-" and "-12"
        /// match but "1-2" and "a" do not.
        /// </summary>
        public static Regex numberRegex = new Regex(@"^[-]?[0-9]*$");

        #region 数値のみ入力許可するプロパティ

        /// <summary>
        /// 数値入力設定
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty = DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxBehaviors), new UIPropertyMetadata(false, IsNumericChanged));

        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetIsNumeric(DependencyObject obj) {
            return (bool)obj.GetValue(IsNumericProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static void SetIsNumeric(DependencyObject obj, bool value) {
            obj.SetValue(IsNumericProperty, value);
        }

        /// <summary>
        /// 数値入力設定が変わったら、イベントを付け替える
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void IsNumericChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            if (!(sender is TextBox tb)) {
                return;
            }

            // Handlers are removed before they are re-added, so setting true repeatedly never
            // attaches them twice.
            tb.KeyDown -= new KeyEventHandler(OnKeyDownNumber);
            tb.PreviewTextInput -= new TextCompositionEventHandler(OnPreviewTextInputNumber);
            DataObject.RemovePastingHandler(tb, new DataObjectPastingEventHandler(TextBoxPastingNumberEventHandler));

            if ((bool)e.NewValue) {
                tb.KeyDown += new KeyEventHandler(OnKeyDownNumber);
                tb.PreviewTextInput += new TextCompositionEventHandler(OnPreviewTextInputNumber);
                DataObject.AddPastingHandler(tb, new DataObjectPastingEventHandler(TextBoxPastingNumberEventHandler));
            }
        }

        private static void OnKeyDownNumber(object sender, KeyEventArgs e) {
            if (!(sender is TextBox tb)) {
                return;
            }

            // D0 to D9 and NumPad0 to NumPad9 are contiguous ranges of the Key enum, which makes
            // these range checks work.
            if (Key.D0 <= e.Key && e.Key <= Key.D9) {         // 通常入力
                e.Handled = false;
            } else if (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) {  // テンキー入力
                e.Handled = false;
            } else if (Key.Delete == e.Key || Key.Back == e.Key || Key.Tab == e.Key || Key.OemMinus == e.Key || Key.Subtract == e.Key) {       // Deleteキー、BackSpaceキー、Tabキー、マイナス（-）
                e.Handled = false;
            } else {
                // 上記以外は無効
                e.Handled = true;
            }
        }

        private static void OnPreviewTextInputNumber(object sender, TextCompositionEventArgs e) {
            if (!(sender is TextBox tb)) {
                return;
            }

            // This runs before the typed text is inserted, so it checks the typed text itself.
            // Typed text that matches (including empty or a lone "-") is let through.
            if (numberRegex.IsMatch(e.Text)) {
                return;
            }

            // Typed text that fails the regex is blocked. The existing text is then rebuilt from
            // only the characters that match on their own, meaning digits or "-". For example,
            // "1a-2" becomes "1-2".
            e.Handled = true;

            string inputValue = "";
            foreach (char inputChar in tb.Text) {
                string inputCharValue = inputChar.ToString();

                if (!numberRegex.IsMatch(inputCharValue)) {
                    continue;
                }

                inputValue += inputCharValue.ToString();
            }

            tb.Text = inputValue;
        }

        private static void TextBoxPastingNumberEventHandler(object sender, DataObjectPastingEventArgs e) {
            TextBox textBoxElement = sender as TextBox;
            string textBoxData = e.DataObject.GetData(typeof(string)) as String;

            // The parsed int is written back, so pasting "007" yields "7". The paste replaces the
            // entire text instead of inserting at the caret. Text that does not parse, such as
            // "abc", leaves the content unchanged.
            int value = 0;
            if (int.TryParse(textBoxData, out value)) {
                textBoxElement.Text = value.ToString();
            }

            // The paste is always cancelled, so clipboard text is never inserted as it stands.
            e.CancelCommand();
            e.Handled = true;
        }
        #endregion
    }
}

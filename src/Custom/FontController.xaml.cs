/*
 * Connects a font ribbon to a WPF RichTextBox in both directions: it reads the formatting of the
 * current selection, or of the whole document, into FontControllerViewModel, and it writes view
 * model values back onto the text. The constructor loads the installed font list and wires two
 * color pickers. Their callbacks update the view model's brushes and transparency. Both sync
 * methods return at once until SetTargeRitchTextBox supplies a target, and again after
 * UnSetTargeRitchTextBox clears it. The change callback is kept in fcd and detached from the view
 * model while formatting is read, so reading the text does not trigger the callback.
 */
using AutoMapper;
using Fluent;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Dialog.ColorPicker;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxbeZo.Custom
{
    /// <summary>
    /// FontController.xaml の相互作用ロジック
    /// </summary>
    public partial class FontController : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Rich text box the ribbon reads from and writes to. It is null until SetTargeRitchTextBox
        /// runs and after UnSetTargeRitchTextBox.
        /// </summary>
        public System.Windows.Controls.RichTextBox targetRichTextBox;


        public bool isInput { set; get; }

        /// <summary>
        /// Change callback passed in by SetTargeRitchTextBox. It is kept here so setFontsRichText
        /// can put it back on the view model after clearing it for the duration of a read.
        /// </summary>
        private FontControllerViewModel.FontChangeDelegate fcd;

        #region InitFontController
        public FontController()
        {
            InitializeComponent();
            
            // Copies the installed font collection into an array, so the view model gets a fixed
            // list to bind to and to search by name.
            var fontFamilies = new System.Windows.Media.FontFamily[System.Windows.Media.Fonts.SystemFontFamilies.Count];
            System.Windows.Media.Fonts.SystemFontFamilies.CopyTo(fontFamilies, 0);
            ViewModel.HeyaFontList = fontFamilies.AsEnumerable<System.Windows.Media.FontFamily>();

            // Lets ViewModel_PropertyChanged keep the size combo box in step with FontSize,
            // whether the size came from the text, the keyboard or a button.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Both pickers share the same two callbacks. The callbacks tell the pickers apart by
            // each picker's ColorPickerType, not by which picker raised the call.
            FontFillColorPicker.changeColorDelegate = ColorPicker_ChangeColor;
            FontFillColorPicker.changeTransparencyDelegate = ColorPicker_ChangeTransparency;

            FontColorPicker.changeColorDelegate = ColorPicker_ChangeColor;
            FontColorPicker.changeTransparencyDelegate = ColorPicker_ChangeTransparency;


            if (SettingsStorage.Instance.UserSetting != null)
            {
                // Picks the installed font whose name matches the stored room font name. If no
                // name matches, FirstOrDefault yields null and Font is set to null.
                ViewModel.Font = ViewModel.HeyaFontList.Where(x => x.ToString() == SettingsStorage.Instance.UserSetting.Room_font_name).FirstOrDefault();
            }
        }

        private void ColorPicker_ChangeColor(object sender)
        {
            var target = (sender as ColorPickerControlView).ColorPickerType;
            switch (target)
            {
                // A label color goes to the background brush, and either font color type goes to
                // the text brush. Each branch closes its own drop-down once a color is chosen.
                case ColorPickerType.LableColor:
                    ViewModel.FontBackColorBrush = FontFillColorPicker.CurrentColor;
                    FontBackColorDropDownButton.IsDropDownOpen = false;
                    break;
                case ColorPickerType.FontColor:
                case ColorPickerType.FontColorEx:
                    ViewModel.FontColorBrush = FontColorPicker.CurrentColor;
                    FontColorDropDownButton.IsDropDownOpen = false;
                    break;
            }
        }

        private void ColorPicker_ChangeTransparency(object sender)
        {
            var target = (sender as ColorPickerControlView);
            switch (target.ColorPickerType)
            {
                case ColorPickerType.LableColor:
                    break;
                // Only the FontColorEx picker changes transparency. Its ratio is counted in
                // tenths, so a ratio of 7 gives a FontTransparency of 0.7. Label pickers are
                // ignored.
                case ColorPickerType.FontColorEx:
                    ViewModel.FontTransparency = target.ViewModel.RatioOfTransparent / 10d;
                    break;
            }
        }
        #endregion


        private void FontBackColorDropDownButton_DropDownOpened(object sender, EventArgs e)
        {
            // Loads the current brush into the picker each time the drop-down opens, so the picker
            // starts from the value in effect rather than from its last pick.
            FontFillColorPicker.CurrentColor = ViewModel.FontBackColorBrush;
        }

        private void FontColorDropDownButton_DropDownOpened(object sender, EventArgs e)
        {
            FontColorPicker.CurrentColor = ViewModel.FontColorBrush;
        }


        #region Font Face&Size

        private void HeyaTextAlignmentRibbonButton_Click(object sender, RoutedEventArgs e)
        {
            var radio = (Fluent.ToggleButton)sender;
            // A checked button applies the alignment stored in its Tag. Unchecking any alignment
            // button falls back to Justify, which is also the view model's default.
            ViewModel.RTextAlignment = (bool)radio.IsChecked ? (System.Windows.TextAlignment)radio.Tag : System.Windows.TextAlignment.Justify;
        }


        #endregion

        private void FontSizeIncreaseRibbonButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves one entry up the size list and stops at the last entry. The decrease handler
            // below stops at index 0.
            if (FontSizeRibbonComboBox.SelectedIndex < FontSizeRibbonComboBox.Items.Count - 1)
            {
                FontSizeRibbonComboBox.SelectedIndex += 1;
            }
        }

        private void FontSizeDecreaseRibbonButton_Click(object sender, RoutedEventArgs e)
        {
            if (FontSizeRibbonComboBox.SelectedIndex > 0)
            {
                FontSizeRibbonComboBox.SelectedIndex -= 1;
            }
        }

        private void FontSizeRibbonComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var value = (sender as System.Windows.Controls.ComboBox).SelectedItem;
            // Skips equal values because the FontSize setter has no equality check. Without this
            // guard, reselecting the same size would raise the notification and call the change
            // callback again.
            if (value != null && (double)value != ViewModel.FontSize)
            {
                ViewModel.FontSize = (double)value;
            }
        }

        private void FontSizeRibbonComboBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Runs after every key release. Text that parses as a positive number becomes the font
            // size at once. Anything else, such as empty text, 0 or a lone dot, is overwritten
            // with the current size.
            var comboBox = sender as System.Windows.Controls.ComboBox;

            //入力されているか
            // コンボボックスに入力されているかチェックします。
            if (double.TryParse(comboBox.Text, out double newValue) && newValue > 0)
            {
                // 編集テキストが見つかった場合は、入力されているとして結果を登録します。
                ViewModel.FontSize = newValue;
            }
            else
            {
                // 編集テキストが見つからない場合は、非入力ということで結果を属性に登録します。
                comboBox.Text = ViewModel.FontSize.ToString();
            }

        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as FontControllerViewModel;

            if (e.PropertyName == "FontSize")
            {
                // A size that is not in the list is added and the list is re-sorted, so the combo
                // box can select it. For example, typing 13 into a list holding 12 and 14 places
                // 13 between them.
                if (!vm.FontSizeList.Exists(x => x == vm.FontSize))
                {
                    ViewModel.FontSizeList.Add(vm.FontSize);
                    ViewModel.FontSizeList.Sort();
                }

                FontSizeRibbonComboBox.SelectedValue = vm.FontSize;

            }
        }

        private void FontSizeRibbonComboBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Tests only the characters just typed, not the whole box text. Digits with at most
            // one dot pass; for anything else, Handled is set to true and the input is dropped.
            Regex regex = new Regex("^[0-9]*(?:\\.[0-9]*)?$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void textBoxPrice_PreviewExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

            // Paste is swallowed so text cannot reach the combo box without going through the
            // character filter above.
            if (e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        public void SetTargeRitchTextBox(RichTextBox rt, CadLib.CadText ct, FontControllerViewModel.FontChangeDelegate fontChangeDelegate)
        {
            targetRichTextBox = rt;

            // Removing the handler before adding it keeps repeated calls with the same box from
            // stacking duplicate handlers.
            targetRichTextBox.PreviewMouseLeftButtonUp -= TargetRichTextBox_PreviewMouseLeftButtonUp;
            targetRichTextBox.PreviewMouseLeftButtonUp += TargetRichTextBox_PreviewMouseLeftButtonUp;

            // Reads the box's current formatting into the view model first, so that values from
            // ct, when given, override what was read.
            setFontsRichText();

            if (ct != null)
            {
                ViewModel.IsVerticalWriting = ct.isTate;
                // The label color is written into the existing brush rather than through the
                // setter, so no property notification or callback fires for it.
                ViewModel.FontBackColorBrush.Color = ct.LabelColor;
                ViewModel.FontTransparency = ct.FontTransparency;
                ViewModel._FontTransparency = ct.FontTransparency;
                // Transparency is held as a fraction, while the picker works in tenths: 0.7
                // becomes a ratio of 7.
                this.FontColorPicker.ViewModel.RatioOfTransparent = (int)(ct.FontTransparency * 10);                
            }
            

            // The new callback is stored in fcd and installed last, after the view model has been
            // filled from the box and from ct.
            fcd = fontChangeDelegate;
            ViewModel.fontChangeDelegate = fcd;

        }
        public void UnSetTargeRitchTextBox()
        {
            // The mouse-up handler stays attached to the old box. When it fires it reaches
            // setFontsRichText, which returns at once because the target is null.
            targetRichTextBox = null;
            fcd = null;
            ViewModel.fontChangeDelegate = null;
        }

        private void TargetRichTextBox_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A mouse-up can change the selection, so the ribbon re-reads the formatting under it.
            setFontsRichText();
        }

        private void setFontsRichText()
        {
            if (this.targetRichTextBox == null) return;
            // With the callback detached, the setters below only update bindings and do not pass
            // the values just read back to the callback.
            ViewModel.fontChangeDelegate = null;
            TextRange range = targetRichTextBox.Selection;

            if (range.IsEmpty)
            {
                // With nothing selected, the whole document is read instead.
                range = new TextRange(targetRichTextBox.Document.ContentStart, targetRichTextBox.Document.ContentEnd);
            }

            if (!range.IsEmpty)
            {
                // When the range mixes values, GetPropertyValue returns a non-matching object. The
                // type check then leaves Font unchanged, and the later checks work the same way.
                var value = range.GetPropertyValue(TextElement.FontFamilyProperty);
                if (value is System.Windows.Media.FontFamily)
                    ViewModel.Font = (System.Windows.Media.FontFamily)value;

                value = range.GetPropertyValue(TextElement.FontSizeProperty);
                if (value is double)
                {
                    // Sizes are rounded to whole numbers by Convert.ToInt32, which rounds halves
                    // to even: 10.5 becomes 10 and 11.5 becomes 12.
                    ViewModel.FontSize = Convert.ToInt32(value);
                }
                else
                {
                    // When sizes are mixed, the size at the range start is used, read from the
                    // span up to the next context position.
                    var nextPos = range.Start.GetNextContextPosition(LogicalDirection.Forward);
                    var range2 = new TextRange(range.Start, nextPos);
                    var value2 = range2.GetPropertyValue(TextElement.FontSizeProperty);
                    if (value2 is double)
                    {
                        ViewModel.FontSize = Convert.ToInt32(value2);
                    }
                }

                value = range.GetPropertyValue(TextElement.ForegroundProperty);
                if (value is System.Windows.Media.Brush)
                    ViewModel.FontColorBrush = (System.Windows.Media.SolidColorBrush)value;

                value = range.GetPropertyValue(TextElement.FontWeightProperty);
                // A range that is only partly bold reads as not bold. Italic below works the same
                // way.
                ViewModel.IsBold = (value is FontWeight && (FontWeight)value == FontWeights.Bold) ? true : false;

                value = range.GetPropertyValue(TextElement.FontStyleProperty);
                ViewModel.IsItalic = (value is FontStyle && (FontStyle)value == FontStyles.Italic) ? true : false;

                //下線
                value = range.GetPropertyValue(Inline.TextDecorationsProperty);
                // Any decoration at all counts as underline. Mixed or missing decorations read as
                // none.
                ViewModel.WithUnderLine = (value is TextDecorationCollection && (TextDecorationCollection)value != null && ((TextDecorationCollection)value).Count > 0) ? true : false;

                value = range.GetPropertyValue(Block.TextAlignmentProperty);
                if (value is System.Windows.TextAlignment)
                    ViewModel.RTextAlignment = (System.Windows.TextAlignment)value;
            }
            else
            {
                // When even the whole document gives an empty range, the view model is reset to
                // the string font defaults from the user settings.
                ViewModel.SetDefaultFonts(null);
            }
            // The picker's ratio is reset to 10 on every read, which is the ratio that maps to a
            // FontTransparency of 1.
            FontColorPicker.ViewModel.RatioOfTransparent = 10;
            ViewModel.fontChangeDelegate = fcd;
        }

        public void ApplyFontsToRichText(string type)
        {
            // type names one view model property to apply. null applies all of them at once.
            if (this.targetRichTextBox == null) return;

            TextRange range = targetRichTextBox.Selection;
            if (range.IsEmpty)
            {
                // The document-level font size is changed only on this path, when nothing is
                // selected, before the range is widened to the whole document.
                targetRichTextBox.Document.FontSize = 0.01;
                range = new TextRange(targetRichTextBox.Document.ContentStart, targetRichTextBox.Document.ContentEnd);
            }

            if (range.IsEmpty) return;

            if (type == null)
            {
                range.ApplyPropertyValue(TextElement.FontFamilyProperty, ViewModel.Font);
                range.ApplyPropertyValue(TextElement.ForegroundProperty, ViewModel.FontColorBrush);
                range.ApplyPropertyValue(TextElement.FontSizeProperty, ViewModel.FontSize);
                range.ApplyPropertyValue(TextElement.FontWeightProperty, ViewModel.IsBold ? FontWeights.Bold : FontWeights.Normal);
                range.ApplyPropertyValue(TextElement.FontStyleProperty, ViewModel.IsItalic ? FontStyles.Italic : FontStyles.Normal);
                //下線
                range.ApplyPropertyValue(Inline.TextDecorationsProperty, ViewModel.WithUnderLine ? TextDecorations.Underline : null);
                // Alignment is set on the whole document, not on the range.
                targetRichTextBox.Document.TextAlignment = ViewModel.RTextAlignment;
                return;
            }

            // The cases use the view model's property names as its setters pass them to the
            // callback. Names without a case, such as IsVerticalWriting, FontTransparency or
            // FontBackColorBrush, change nothing here.
            switch (type)
            {
                case "Font":
                    range.ApplyPropertyValue(TextElement.FontFamilyProperty, ViewModel.Font);
                    break;
                case "FontColorBrush":
                    range.ApplyPropertyValue(TextElement.ForegroundProperty, ViewModel.FontColorBrush);
                    break;
                case "FontSize":
                    range.ApplyPropertyValue(TextElement.FontSizeProperty, ViewModel.FontSize);
                    break;
                case "IsBold":
                    range.ApplyPropertyValue(TextElement.FontWeightProperty, ViewModel.IsBold ? FontWeights.Bold : FontWeights.Normal);
                    break;
                case "IsItalic":
                    //斜体
                    range.ApplyPropertyValue(TextElement.FontStyleProperty, ViewModel.IsItalic ? FontStyles.Italic : FontStyles.Normal);
                    break;
                // Passing null removes any decoration from the range.
                case "WithUnderLine":
                    //下線
                    range.ApplyPropertyValue(Inline.TextDecorationsProperty, ViewModel.WithUnderLine ? TextDecorations.Underline : null);
                    break;
                case "RTextAlignment":
                    targetRichTextBox.Document.TextAlignment = ViewModel.RTextAlignment;
                    break;
            }

        }
    }
}

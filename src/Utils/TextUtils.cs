/*
 * Static helpers that read and rewrite the FlowDocument inside a WPF RichTextBox, treating it
 * mostly as paragraphs of Run elements. The writers (SetText, AddText, InsertText) build one new
 * Run per call and place it in the first or last paragraph, creating a paragraph when needed. Each
 * Run is styled either from the box's own font properties or from a view model's font settings.
 * The readers return plain text, flatten an inline to a single Run through the recursive
 * GetInlineString, or find a position by counting characters. The class has no fields, so each
 * call works only on its arguments.
 */
using IxbeZo.Custom;
using IxbeZo.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace IxbeZo.Utils
{
    /// <summary>
    /// FlowDocument(RichTextBox)操作関連の機能を提供するクラス
    /// </summary>
    public class TextUtils
    {
        /// <summary>
        /// テキストをポイントする
        /// </summary>
        public static TextPointer GetPoint(TextPointer start, int x)
        {
            // Walks forward one symbol at a time from start. A step counts only when the symbol
            // behind the current pointer is text or the document edge, so element tags such as Run
            // and Paragraph boundaries do not use up x. Example: from "ab|cd" with x = 2, two text
            // steps give "abcd|". When x is 0 the loop never runs and start is returned unchanged.
            var point = start;

            for (int i = 0; i < x && point != null; point = point.GetPositionAtOffset(1, LogicalDirection.Forward))
            {
                if (point.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text ||
                    point.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.None)
                {
                    i++;
                }

                // At the end of the content the next offset is null. Returning here gives the last
                // valid position instead of advancing point to null, so asking for more characters
                // than exist clamps to the end.
                if (point.GetPositionAtOffset(1, LogicalDirection.Forward) == null)
                {
                    return point;
                }
            }

            return point;
        }

        /// <summary>
        /// テキストを設定する
        /// </summary>
        public static void SetText(RichTextBox richTextBox, string text)
        {
            SetText(richTextBox, text, null);
        }

        public static void SetText(RichTextBox richTextBox, string text, MainWindowViewModel vm)
        {
            // Replaces the whole document with exactly one paragraph that holds one run.
            richTextBox.Document.Blocks.Clear();
            var paragraph = new Paragraph();
            var run = new Run(text);
            // With no view model the run copies the box's current font, so the text looks like the
            // control's default style; otherwise the Heya font settings apply, and the flags map
            // only to Bold/Normal and Italic/Normal.
            if (vm == null)
            {
                run.FontFamily = richTextBox.FontFamily;
                run.FontSize = richTextBox.FontSize;
                run.Foreground = richTextBox.Foreground;
                run.FontWeight = richTextBox.FontWeight;
                run.FontStyle = richTextBox.FontStyle;
            }
            else
            {
                run.FontFamily = vm.HeyaFont;
                run.FontSize = vm.HeyaFontSize;
                run.Foreground = vm.HeyaFontColor;
                run.FontWeight = (vm.IsHeyaFontBold ? FontWeights.Bold : FontWeights.Normal);
                run.FontStyle = (vm.IsHeyaFontItalic ? FontStyles.Italic : FontStyles.Normal);
            }
            paragraph.Inlines.Add(run);
            richTextBox.Document.Blocks.Add(paragraph);
        }

        public static void SetTextKeepingFormat(RichTextBox richTextBox, string text)
        {
            // Expects the first block to be a Paragraph whose first inline is a Run; the casts
            // throw otherwise, and ElementAt throws on an empty document.
            var paragraph = (Paragraph)richTextBox.Document.Blocks.ElementAt(0);
            var run = (Run)paragraph.Inlines.ElementAt(0);
            run.Text = text;
            // Clearing the inlines and blocks and then re-adding only this run and paragraph
            // discards every other inline and block, leaving one paragraph with one run that keeps
            // its existing formatting.
            paragraph.Inlines.Clear();
            richTextBox.Document.Blocks.Clear();
            paragraph.Inlines.Add(run);
            richTextBox.Document.Blocks.Add(paragraph);
        }

        public static void AddText(RichTextBox richTextBox, string text)
        {
            AddText(richTextBox, text, null);
        }

        public static void AddText(RichTextBox richTextBox, string text, MainWindowViewModel vm)
        {
            // Appends to the last block only when it is a Paragraph; if it is another block type
            // or the document is empty, a new paragraph is created and flg marks that it must be
            // added to the document.
            var paragraph = richTextBox.Document.Blocks.LastBlock as Paragraph;
            bool flg = false;
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                flg = true;
            }
            var run = new Run(text);
            if (vm == null)
            {
                run.FontFamily = richTextBox.FontFamily;
                run.FontSize = richTextBox.FontSize;
                run.Foreground = richTextBox.Foreground;
                run.FontWeight = richTextBox.FontWeight;
                run.FontStyle = richTextBox.FontStyle;
            }
            else
            {
                run.FontFamily = vm.HeyaFont;
                run.FontSize = vm.HeyaFontSize;
                run.Foreground = vm.HeyaFontColor;
                run.FontWeight = (vm.IsHeyaFontBold ? FontWeights.Bold : FontWeights.Normal);
                run.FontStyle = (vm.IsHeyaFontItalic ? FontStyles.Italic : FontStyles.Normal);
            }
            paragraph.Inlines.Add(run);
            // An existing paragraph is already in the document, so only a newly created one is
            // added, at the end of Blocks.
            if (flg)
            {
                richTextBox.Document.Blocks.Add(paragraph);
            }
        }

        public static void AddText(RichTextBox richTextBox, string text, TextEditControllerViewModel tvm, FontControllerViewModel fvm)
        {
            var paragraph = richTextBox.Document.Blocks.LastBlock as Paragraph;
            bool flg = false;
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                flg = true;
            }
            var run = new Run(text);
            // Style comes from the font view model's Font, FontSize, FontColorBrush, IsBold and
            // IsItalic; a null fvm falls back to the box's own font.
            if (fvm == null)
            {
                run.FontFamily = richTextBox.FontFamily;
                run.FontSize = richTextBox.FontSize;
                run.Foreground = richTextBox.Foreground;
                run.FontWeight = richTextBox.FontWeight;
                run.FontStyle = richTextBox.FontStyle;
            }
            else
            {
                run.FontFamily = fvm.Font;
                run.FontSize = fvm.FontSize;
                run.Foreground = fvm.FontColorBrush;
                run.FontWeight = (fvm.IsBold ? FontWeights.Bold : FontWeights.Normal);
                run.FontStyle = (fvm.IsItalic ? FontStyles.Italic : FontStyles.Normal);
            }
            paragraph.Inlines.Add(run);
            if (flg)
            {
                richTextBox.Document.Blocks.Add(paragraph);
            }
        }

        public static void InsertText(RichTextBox richTextBox, string text)
        {
            InsertText(richTextBox, text, null);
        }

        public static void InsertText(RichTextBox richTextBox, string text, MainWindowViewModel vm)
        {
            // Works like AddText but targets the first block and puts the new run at the start of
            // that paragraph.
            var paragraph = richTextBox.Document.Blocks.FirstBlock as Paragraph;
            bool flg = false;
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                flg = true;
            }
            var run = new Run(text);
            if (vm == null)
            {
                run.FontFamily = richTextBox.FontFamily;
                run.FontSize = richTextBox.FontSize;
                run.Foreground = richTextBox.Foreground;
                run.FontWeight = richTextBox.FontWeight;
                run.FontStyle = richTextBox.FontStyle;
            }
            else
            {
                run.FontFamily = vm.HeyaFont;
                run.FontSize = vm.HeyaFontSize;
                run.Foreground = vm.HeyaFontColor;
                run.FontWeight = (vm.IsHeyaFontBold ? FontWeights.Bold : FontWeights.Normal);
                run.FontStyle = (vm.IsHeyaFontItalic ? FontStyles.Italic : FontStyles.Normal);
            }
            // InsertBefore needs an existing sibling, so an empty inline collection takes a plain
            // Add instead.
            if (paragraph.Inlines.FirstInline == null)
            {
                paragraph.Inlines.Add(run);
            }
            else
            {
                paragraph.Inlines.InsertBefore(paragraph.Inlines.FirstInline, run);
            }

            // A paragraph created here is added with Blocks.Add; when the document was empty it
            // becomes the only block.
            if (flg)
            {
                richTextBox.Document.Blocks.Add(paragraph);
            }
        }

        public static void InsertText(RichTextBox richTextBox, string text, TextEditControllerViewModel tvm, FontControllerViewModel fvm)
        {
            var paragraph = richTextBox.Document.Blocks.FirstBlock as Paragraph;
            bool flg = false;
            if (paragraph == null)
            {
                paragraph = new Paragraph();
                flg = true;
            }
            var run = new Run(text);
            if (fvm == null)
            {
                run.FontFamily = richTextBox.FontFamily;
                run.FontSize = richTextBox.FontSize;
                run.Foreground = richTextBox.Foreground;
                run.FontWeight = richTextBox.FontWeight;
                run.FontStyle = richTextBox.FontStyle;
            }
            else
            {
                run.FontFamily = fvm.Font;
                run.FontSize = fvm.FontSize;
                run.Foreground = fvm.FontColorBrush;
                run.FontWeight = (fvm.IsBold ? FontWeights.Bold : FontWeights.Normal);
                run.FontStyle = (fvm.IsItalic ? FontStyles.Italic : FontStyles.Normal);
            }
            // Same placement rule as the other InsertText overload: Add for an empty paragraph,
            // otherwise insert before the current first inline.
            if (paragraph.Inlines.FirstInline == null)
            {
                paragraph.Inlines.Add(run);
            }
            else
            {
                paragraph.Inlines.InsertBefore(paragraph.Inlines.FirstInline, run);
            }

            if (flg)
            {
                richTextBox.Document.Blocks.Add(paragraph);
            }
        }

        public static void RemoveText(RichTextBox richTextBox, params string[] text)
        {
            // Visits only top-level Paragraph blocks and their direct Run inlines; runs nested
            // inside a Span or inside other block types are not changed. Emptied runs stay in the
            // document.
            for (int i = richTextBox.Document.Blocks.Count() - 1; 0 <= i; i--)
            {
                var block = richTextBox.Document.Blocks.ElementAt(i);
                if (block is Paragraph)
                {
                    var paragraph = block as Paragraph;
                    for (int j = paragraph.Inlines.Count() - 1; 0 <= j; j--)
                    {
                        var inline = paragraph.Inlines.ElementAt(j);
                        if (inline is Run)
                        {
                            var run = inline as Run;
                            // Each string is removed in the order given, so earlier removals can
                            // change what later ones match. Example: run "xabcab" with {"ab", "c"}
                            // becomes "xc" and then "x". A null or empty entry makes
                            // string.Replace throw.
                            foreach (var t in text)
                            {
                                run.Text = run.Text.Replace(t, string.Empty);
                            }
                        }
                    }
                }
            }
        }

        public static string GetText(RichTextBox richTextBox)
        {
            return GetText(richTextBox.Document);
        }

        /// <summary>
        /// FlowDocumentのプレーンテキストを取得する
        /// </summary>
        public static string GetText(FlowDocument flowDocument)
        {
            var textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            // TextRange.Text ends each paragraph with "\r\n". Trimming strips every trailing CR
            // and LF, so "a" in one paragraph returns "a", and empty trailing paragraphs disappear
            // as well.
            return textRange.Text.TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Inline中のRunを取得する
        /// </summary>
        public static Run GetRun(Inline inline)
        {
            if (inline is Run)
            {
                // A Run is returned as the same instance, not a copy, so changing it changes the
                // document.
                return (Run)inline;
            }

            // A Span, including subclasses such as Bold or Hyperlink, is flattened into a new Run
            // that is not attached to any document. Its text joins all nested Run text, and it
            // takes the span's resolved font and brushes, so the formatting of the inner runs is
            // lost.
            if (inline is Span)
            {
                var span = (Span)inline;
                var str = string.Empty;
                foreach (Inline x in span.Inlines)
                {
                    str += GetInlineString(x);
                }

                return new Run(str)
                {
                    FontFamily = span.FontFamily,
                    FontSize = span.FontSize,
                    Foreground = span.Foreground,
                    Background = span.Background,
                    FontWeight = span.FontWeight,
                    FontStyle = span.FontStyle
                };
            }

            // Any other inline type, such as LineBreak or InlineUIContainer, yields an empty new
            // Run.
            return new Run();
        }

        /// <summary>
        /// Xamlからテキストボックスを作成する
        /// </summary>
        public static RichTextBox NewRichTextBox(string richText)
        {
            RichTextBox richTextBox = null;
            try
            {
                // The XAML root must be a FlowDocument. A parse error or a failed cast is caught
                // below, logged as a warning, and leaves the result null, so callers must check
                // for null.
                richTextBox = new RichTextBox((FlowDocument)XamlReader.Parse(richText));
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetLogger("MadoriLog").Warn(ex);
            }
            return richTextBox;
        }

        private static string GetInlineString(Inline inline)
        {
            var ret = string.Empty;
            // Recurses through nested Spans and concatenates Run text in document order; other
            // inline types add nothing.
            if (inline is Run)
            {
                ret = ((Run)inline).Text;
            }
            else if (inline is Span)
            {
                foreach (Inline x in ((Span)inline).Inlines)
                {
                    ret += GetInlineString(x);
                }
            }

            return ret;
        }
    }
}

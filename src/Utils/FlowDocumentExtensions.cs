/*
 * Turns a FlowDocument into one WPF FormattedText that keeps each Run's font, size, color, stretch
 * and decorations. A single forward walk yields each Run and Paragraph, and it is run twice: once
 * to build the text with a newline per paragraph, and once to apply each Run's formatting to its
 * character range. Both passes must see the same sequence, or the offsets will not line up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxbeZo.Utils
{
    public static class FlowDocumentExtensions
    {
        /// <summary>
        /// Walks context positions from ContentStart and yields a Run or Paragraph when the pointer
        /// sits just before its end tag. As a result, Runs come before the Paragraph that holds
        /// them, and other inline elements such as Span are skipped while the Runs inside them are
        /// not.
        /// </summary>
        internal static IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
        {
            var position = doc.ContentStart;
            while (position != null && position.CompareTo(doc.ContentEnd) <= 0)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    if (position.Parent is Run run)
                        yield return run;
                    else if (position.Parent is Paragraph paragraph)
                        yield return paragraph;
                }
                // Returns null past the last position, which ends the loop.
                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        public static FormattedText GetFormattedText(this FlowDocument doc)
        {
            // A null document gives an empty FormattedText with the fixed default font and size, a
            // black brush and ja-JP culture, instead of throwing.
            if (doc == null) {
                return new FormattedText(
                    string.Empty,
                    System.Globalization.CultureInfo.GetCultureInfo("ja-JP"),
                    FlowDirection.LeftToRight,
                    new Typeface(new FontFamily(Constants.CommonConst.DEFAULT_FONT), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    Constants.CommonConst.DEFAULT_FONT_SIZE,
                    Brushes.Black);
            }

            var result = new FormattedText(
                GetText(doc),
                System.Globalization.CultureInfo.CurrentCulture,
                doc.FlowDirection,
                new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch),
                doc.FontSize,
                doc.Foreground);

            int offset = 0;
            // Example: a paragraph with Runs "ab" and "cde" gives the text "abcde\r\n" on Windows.
            // The Runs format ranges 0–2 and 2–5, and the paragraph moves the offset to 7.
            foreach (var textElement in GetRunsAndParagraphs(doc))
            {
                if (textElement is Run run)
                {
                    var length = run.Text.Length;
                    result.SetFontFamily(run.FontFamily, offset, length);
                    result.SetFontStyle(run.FontStyle, offset, length);
                    result.SetFontWeight(run.FontWeight, offset, length);
                    result.SetFontSize(run.FontSize, offset, length);
                    result.SetForegroundBrush(run.Foreground, offset, length);
                    result.SetFontStretch(run.FontStretch, offset, length);
                    result.SetTextDecorations(run.TextDecorations, offset, length);
                    offset += length;
                }
                else
                {
                    offset += Environment.NewLine.Length;
                }
            }
            return result;
        }

        private static string GetText(FlowDocument doc)
        {
            var builder = new StringBuilder();
            foreach (var textElement in GetRunsAndParagraphs(doc))
            {
                builder.Append(textElement is Run run ? run.Text : Environment.NewLine);
            }
            return builder.ToString();
        }
    }
}

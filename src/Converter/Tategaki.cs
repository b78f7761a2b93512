/*
 * Builds one combined outline Geometry from a string by drawing each character separately and
 * placing the glyphs in sequence, turning full-width glyphs by -90 degrees. Formatting is read
 * from a FlowDocument held in an internal RichTextBox: callers set Str and, for formatting,
 * FlwDoc, then call makeVertical. A TextPointer walks that document in step with the string, so
 * the nth character of Str takes the formatting of the nth text character in the document.
 * Full-width and half-width are told apart by their Shift_JIS byte counts.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxbeZo.Converter
{
    public class Tategaki
    {
        private string str;
        /// <summary>
        /// Shared by both width checks. Under Shift_JIS a full-width character encodes to two bytes
        /// and a half-width one to one byte, so "あa" gives 3 bytes and counts as neither.
        /// </summary>
        private static Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");

        private static bool isZenkaku(string str)
        {
            // バイト数が文字数の2倍であれば全部全角
            return sjisEnc.GetByteCount(str) == str.Length * 2;
        }

        private static bool isHankaku(string str)
        {
            // バイト数と文字数が一致すれば全部半角
            return sjisEnc.GetByteCount(str) == str.Length;
        }

        RichTextBox rt = new RichTextBox();

        public string Str
        {
            set { str = value; }
        }

        public FlowDocument FlwDoc
        {
            set
            {
                rt.Document = value;
            }
        }

        // Constructor
        public Tategaki()
        {
            // Default text, used when Str is never set.
            str = "あ、い。う・えおaiueo";
        }


        /// <summary>
        /// Returns null when str is empty. Full-width characters are rotated -90 degrees.
        /// Half-width characters are only shifted.
        /// Each character takes the font family, size, style and weight of the character at the
        /// same place in FlwDoc, or the document's own once FlwDoc has no more characters.
        /// </summary>
        public Geometry makeVertical()
        {
            Geometry geometry = null;

            // If the document has no text, the first scan below leaves pos null, and every
            // character then takes the document's own formatting.
            TextPointer pos = this.rt.Document.ContentStart.GetNextContextPosition(LogicalDirection.Forward);

            foreach (char c in str)
            {
                while (pos != null && pos.GetPointerContext(LogicalDirection.Forward) != TextPointerContext.Text)
                {
                    pos = pos.GetNextContextPosition(LogicalDirection.Forward);
                }
                DependencyObject fmt = (DependencyObject)(pos?.Parent as TextElement) ?? this.rt.Document;
                // The pointer moves one symbol on before the blank check below, so a skipped blank
                // still uses up its matching document character and later characters stay aligned.
                pos = pos?.GetPositionAtOffset(1, LogicalDirection.Forward);
                double fontSize = (double)fmt.GetValue(TextElement.FontSizeProperty);
                // Unicode文字列から文字形状を生成
                FormattedText ft = new FormattedText(c.ToString(),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface((FontFamily)fmt.GetValue(TextElement.FontFamilyProperty), (FontStyle)fmt.GetValue(TextElement.FontStyleProperty),
                        (FontWeight)fmt.GetValue(TextElement.FontWeightProperty), FontStretches.Normal),
                    fontSize, // フォント サイズ
                    System.Windows.Media.Brushes.Black // 塗りつぶすブラシ
                    );
                // Width of everything placed so far. A non-punctuation glyph is shifted right by
                // this less half its own height, so a width of 40 and a height of 12 give an x
                // offset of 34.
                double preWidth = geometry == null ? 0 : geometry.Bounds.Width;
                var nextGeometry = ft.BuildGeometry(new Point(0, 0));
                // A blank has no outline (empty bounds), so it would give infinite offsets; it is skipped.
                if (nextGeometry.Bounds.IsEmpty) continue;
                var height = nextGeometry.Bounds.Height;


                if (isZenkaku(c.ToString()))
                {
                    if (char.IsPunctuation(c))
                    {
                        // Punctuation is offset by the gap between the font size and the glyph
                        // width. With size 20 and width 6 the margin is 14, so x becomes preWidth
                        // - 20 and y becomes -14. The rotation centre comes from the glyph's
                        // corners, with the lower one pushed right and up by the font size.
                        var GYOU_MARGIN = fontSize - nextGeometry.Bounds.Width;
                        var center = CadCom.lineCenter(nextGeometry.Bounds.TopLeft, new Point(nextGeometry.Bounds.BottomRight.X + fontSize, nextGeometry.Bounds.BottomRight.Y - fontSize));
                        // The group applies the rotation first and then the translation, so the
                        // offset acts on the already turned glyph.
                        var transformGroup = new TransformGroup();
                        RotateTransform rotateTransform1 = new RotateTransform(-90, center.X, center.Y);
                        var translateTransform = new TranslateTransform(preWidth - GYOU_MARGIN - nextGeometry.Bounds.Width, -GYOU_MARGIN);
                        transformGroup.Children.Add(rotateTransform1);
                        transformGroup.Children.Add(translateTransform);
                        nextGeometry.Transform = transformGroup;
                    }
                    else
                    {
                        var center = CadCom.lineCenter(nextGeometry.Bounds.TopLeft, nextGeometry.Bounds.BottomRight);
                        var transformGroup = new TransformGroup();
                        RotateTransform rotateTransform1 = new RotateTransform(-90, center.X, center.Y);
                        var translateTransform = new TranslateTransform(preWidth - height / 2, 0);
                        transformGroup.Children.Add(rotateTransform1);
                        transformGroup.Children.Add(translateTransform);
                        nextGeometry.Transform = transformGroup;
                    }
                }
                else
                {
                    // Any character whose Shift_JIS byte count is not two lands here and is only
                    // translated, by the same offset as full-width non-punctuation.
                    var transformGroup = new TransformGroup();
                    var translateTransform = new TranslateTransform(preWidth - height / 2, 0);
                    transformGroup.Children.Add(translateTransform);
                    nextGeometry.Transform = transformGroup;
                }
                // Each glyph joins the running union with its transform already set, so on the
                // next pass preWidth includes the glyph just placed.
                geometry = geometry == null ? nextGeometry : Geometry.Combine(geometry, nextGeometry, GeometryCombineMode.Union, null);
            }

            // Null also results when every character was blank.
            return geometry == null ? null : geometry;

        }
    }
}

/*
 * Draws text placed by its center point and rotated by Angle. The string comes either from
 * RichText, a FlowDocument in XAML whose run sizes are scaled to drawing units, or from Text with
 * the area placeholder replaced by AreaText. drawProc builds a FormattedText, or for vertical
 * writing a geometry of rotated columns, and measures the unrotated box with getRect. It then
 * draws the label, frame and text under a rotation about Location. getGeometry, Select and
 * transform use the same box and angle, so hit testing matches what is drawn.
 */
using IxbeZo.Constants;
using IxbeZo.Converter;
using IxbeZo.Properties;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using Svg;
using Svg.Transforms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 図面上の文字. Locationを中心に、Angle(ラジアン)だけ回して描く.
    /// </summary>
    [Serializable]
    public class CadText : CadElement, ICadDrawable, ICadSVG
    {
        private CadFont font;

        //文字列
        [XmlAttribute] public string Text { get; set; } = "";

        //文字の中心位置
        [XmlIgnore] public Point Location { get; set; }

        [XmlAttribute("Location")] public string xml_location
        {
            // Location goes through the Point TypeConverter in invariant form, so saved files do
            // not depend on the user's locale.
            get => TypeDescriptor.GetConverter(typeof(Point)).ConvertToInvariantString(Location);
            set => Location = (Point)TypeDescriptor.GetConverter(typeof(Point)).ConvertFromInvariantString(value);
        }

        //回転角(ラジアン)
        [XmlAttribute] public double Angle { get; set; }

        //文字サイズ(図面の単位 = ポイント × FONT_SCALE)
        [XmlAttribute] public double fontSize { get; set; } = CommonConst.DEFAULT_FONT_SIZE * CommonConst.FONT_SCALE;

        [XmlAttribute] public string fontName { get; set; } = CommonConst.DEFAULT_FONT;

        [XmlIgnore] public FontWeight fontWeight { get; set; } = FontWeights.Normal;

        [XmlAttribute("Weight")] public string xml_weight
        {
            get => new FontWeightConverter().ConvertToInvariantString(fontWeight);
            set => fontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(value);
        }

        [XmlIgnore] public FontStyle fontStyle { get; set; } = FontStyles.Normal;

        [XmlAttribute("Style")] public string xml_style
        {
            get => new FontStyleConverter().ConvertToInvariantString(fontStyle);
            set => fontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(value);
        }

        //文字の色
        [XmlIgnore] public Color Color { get; set; } = Colors.Black;

        [XmlAttribute("Color")] public string xml_color
        {
            // Color.ToString gives a #AARRGGBB string, and ColorConverter parses that same form
            // back.
            get => Color.ToString();
            set => Color = (Color)ColorConverter.ConvertFromString(value);
        }

        //ラベル(背景の塗りつぶし)の色
        [XmlIgnore] public Color LabelColor { get; set; } = Colors.White;

        [XmlAttribute("LabelColor")] public string xml_labelColor
        {
            get => LabelColor.ToString();
            set => LabelColor = (Color)ColorConverter.ConvertFromString(value);
        }

        //文字の不透明度(0～1)
        [XmlAttribute] public double FontTransparency { get; set; } = 1.0;

        //文字の幅
        [XmlAttribute] public double MaxWidth { get; set; }

        //書式付きの文字(FlowDocumentのXAML)
        [XmlAttribute] public string RichText { get; set; }

        [XmlAttribute] public TextAlignment TextAlignment { get; set; } = TextAlignment.Center;

        //部屋などの一部の文字
        [XmlAttribute] public bool isPart { get; set; }

        //文字枠
        [XmlAttribute] public bool isFraming { get; set; }

        //ラベル(背景の塗りつぶし)
        [XmlAttribute] public bool isFringing { get; set; }

        //縦書き
        [XmlAttribute] public bool isTate { get; set; }

        //下線
        [XmlAttribute] public bool isUnderline { get; set; }

        //部屋の面積(部屋名の面積の書式をこの文字にして描く。部屋が描くときに設定する)
        [XmlIgnore] public string AreaText { get; set; }

        /// <summary>
        /// 文字のフォント. 設定すると書体、サイズ、太さ、スタイル、色、縦書きを文字に写す(保存は写した値で行う).
        /// </summary>
        [XmlIgnore] public CadFont cadFont
        {
            get => font;
            set {
                font = value;
                // A null font is stored, but the values copied earlier are kept, so the text keeps
                // its last face, size and color.
                if (value == null) {
                    return;
                }
                fontName = value.Name;
                fontSize = value.Size;
                fontWeight = value.Weight;
                fontStyle = value.Style;
                Color = value.Color;
                isTate = value.IsTate;
            }
        }

        public CadText()
        {
            drawLayer = CadFigure.Layer.Figure;
            selectLayer = drawLayer;
        }

        public override CadElement clone()
        {
            CadText c = new();
            copyTo(c);
            c.font = (CadFont)font?.Clone();
            c.Text = Text;
            c.Location = Location;
            c.Angle = Angle;
            c.fontSize = fontSize;
            c.fontName = fontName;
            c.fontWeight = fontWeight;
            c.fontStyle = fontStyle;
            c.Color = Color;
            c.LabelColor = LabelColor;
            c.FontTransparency = FontTransparency;
            c.MaxWidth = MaxWidth;
            c.RichText = RichText;
            c.TextAlignment = TextAlignment;
            c.isPart = isPart;
            c.isFraming = isFraming;
            c.isFringing = isFringing;
            c.isTate = isTate;
            c.isUnderline = isUnderline;
            return c;
        }

        //部屋の面積の書式を面積にする
        private string withArea(string s)
        {
            // Without AreaText the string is returned unchanged; otherwise every occurrence of the
            // user's area format is replaced by the area.
            return AreaText == null ? s : s.Replace(Settings.Default.User_AreaFormat, AreaText);
        }

        //書式付きの文字(ないときはnull). 面積の書式は面積にし、文字サイズは図面の単位(ポイント × FONT_SCALE)にする
        private FlowDocument getRichDocument()
        {
            // Empty RichText, or XAML whose root is not a FlowDocument, gives null, and callers
            // then fall back to Text.
            if (string.IsNullOrEmpty(RichText) || !(XamlReader.Parse(RichText) is FlowDocument fd)) {
                return null;
            }
            List<Run> runs = new List<Run>();
            // Runs are gathered until the next non-Run element, which closes a group; the area
            // placeholder is then replaced within that group, so a placeholder split over several
            // runs is still found.
            foreach (TextElement te in FlowDocumentExtensions.GetRunsAndParagraphs(fd).ToList()) {
                if (te is Run run) {
                    // The scale is applied on every call because the document is parsed again from
                    // RichText each time, so sizes in the XAML stay in points.
                    run.FontSize *= CommonConst.FONT_SCALE;
                    runs.Add(run);
                }
                else {
                    replaceArea(runs);
                    runs.Clear();
                }
            }
            return fd;
        }

        //段落のRunの文字の面積の書式を面積にする(書式がRunに分かれていれば、最初のRunの書式で面積を入れ、残りを後のRunから消す)
        private void replaceArea(List<Run> runs)
        {
            string fmt = Settings.Default.User_AreaFormat;
            if (AreaText == null || string.IsNullOrEmpty(fmt)) {
                return;
            }
            // The match is found in the joined text of the group and then mapped back to positions
            // in the runs.
            string text = string.Concat(runs.Select(r => r.Text));
            // The next search starts after the inserted area text, so an AreaText that contains
            // the format is not matched again.
            for (int i = text.IndexOf(fmt, StringComparison.Ordinal); i >= 0; i = text.IndexOf(fmt, i + AreaText.Length, StringComparison.Ordinal)) {
                int k = 0, o = i, n = fmt.Length;
                // Walk the runs to find run k and the offset o within it where the match starts.
                for (; o >= runs[k].Text.Length; k++) {
                    o -= runs[k].Text.Length;
                }
                // The match is deleted run by run: the first run gets AreaText at the match
                // position, and later runs only lose their share. Example: runs "A", "B#", "#C"
                // with format "##" and AreaText "10": the match starts at 2, which is offset 1 in
                // run 1, so run 1 becomes "B10", run 2 becomes "C", and the joined text is
                // "AB10C".
                for (int j = k; n > 0; j++, o = 0) {
                    int t = Math.Min(n, runs[j].Text.Length - o);
                    runs[j].Text = runs[j].Text.Remove(o, t).Insert(o, j == k ? AreaText : "");
                    n -= t;
                }
                // Rejoin so that later indexes refer to the edited text.
                text = string.Concat(runs.Select(r => r.Text));
            }
        }

        //表示する文字列(書式付きの文字があればその文字)
        private string getDispText()
        {
            FlowDocument fd = getRichDocument();
            // With rich text, the plain string is read from the document after getRichDocument's
            // replacement; otherwise it comes from Text.
            return fd != null ? TextUtils.GetText(fd) : withArea(Text ?? "");
        }

        //描画用の文字を作る(書式付きの文字はその書式で描き、brushがnullなら書式の色のまま)
        private FormattedText makeFormattedText(Brush brush)
        {
            FlowDocument fd = getRichDocument();
            FormattedText ft;
            if (fd != null) {
                // A null brush keeps the colors set in the rich text.
                ft = fd.GetFormattedText();
                if (brush != null) {
                    ft.SetForegroundBrush(brush);
                }
            }
            else {
                ft = new FormattedText(getDispText(), CultureInfo.GetCultureInfo("ja-JP"), FlowDirection.LeftToRight,
                    new Typeface(new FontFamily(fontName), fontStyle, fontWeight, FontStretches.Normal), fontSize > 0 ? fontSize : 1, brush ?? new SolidColorBrush(Color), 1.0);
                if (isUnderline) {
                    ft.SetTextDecorations(TextDecorations.Underline);
                }
            }
            //行の揃えは文字全体の幅の中で行う
            ft.MaxTextWidth = Math.Ceiling(ft.WidthIncludingTrailingWhitespace) + 1;
            // MaxTextWidth is set just above the widest line (a measured width of 37.2 gives 38 +
            // 1 = 39), so TextAlignment moves shorter lines only within that width, and getRect
            // uses the same width.
            ft.TextAlignment = TextAlignment;
            return ft;
        }

        /// <summary>
        /// 縦書きの文字の形. 段落(行)ごとにTategakiで文字を並べて右へ90度回し、行は右から左へ置いて、全体の中心をLocationにする
        /// </summary>
        private Geometry makeTateGeometry()
        {
            FlowDocument fd = getRichDocument();
            if (fd == null) {
                fd = new FlowDocument();
                // Without rich text, each line of Text after area replacement becomes one
                // paragraph in the element's font; carriage returns are dropped so CRLF and LF
                // split the same way.
                foreach (string line in withArea(Text ?? "").Replace("\r", "").Split('\n')) {
                    fd.Blocks.Add(new Paragraph(new Run(line)) {
                        FontFamily = new FontFamily(fontName), FontSize = fontSize > 0 ? fontSize : 1, FontStyle = fontStyle, FontWeight = fontWeight
                    });
                }
            }
            GeometryGroup gg = new GeometryGroup();
            double x = 0;
            // ToList takes a snapshot because each paragraph is removed from fd before being
            // placed in its own FlowDocument, and a paragraph can belong to only one document.
            foreach (Paragraph p in fd.Blocks.OfType<Paragraph>().ToList()) {
                fd.Blocks.Remove(p);
                FlowDocument line = new FlowDocument(p);
                string str = string.Concat(FlowDocumentExtensions.GetRunsAndParagraphs(line).OfType<Run>().Select(r => r.Text));
                Geometry g = new Tategaki() { FlwDoc = line, Str = str }.makeVertical();
                // A paragraph for which makeVertical returns null adds no column and does not move
                // x.
                if (g == null) {
                    continue;
                }
                //横に並んだ文字の上端を行の右端xに、左端を上端0にする
                Rect b = g.Bounds;
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(new RotateTransform(90));
                // Rotating by 90 degrees maps bounds (L,T,W,H) to x from -(T+H) to -T and y from L
                // to L+W; this translation moves them to x from x−H to x and y from 0 to W.
                tg.Children.Add(new TranslateTransform(x + b.Top, -b.Left));
                gg.Children.Add(new GeometryGroup() { Children = { g }, Transform = tg });
                // The next column goes to the left, leaving a gap of half a column height.
                x -= b.Height * 1.5;
            }
            Rect r = gg.Bounds;
            if (!r.IsEmpty) {
                // Shift the whole group so that its box center lands on Location; an empty box is
                // left where it is.
                gg.Transform = new TranslateTransform(Location.X - r.X - r.Width / 2, Location.Y - r.Y - r.Height / 2);
            }
            return gg;
        }

        //回す前の文字の枠(縦書きは形の枠)
        private Rect getRect(FormattedText ft, Geometry tate)
        {
            if (tate != null) {
                // An empty vertical geometry gives a zero-size box at Location.
                return tate.Bounds.IsEmpty ? new Rect(Location, Location) : tate.Bounds;
            }
            // The horizontal box is centered on Location and uses MaxTextWidth, the same width the
            // alignment uses.
            return new Rect(Location.X - ft.MaxTextWidth / 2, Location.Y - ft.Height / 2, ft.MaxTextWidth, ft.Height);
        }

        //回す前の文字の枠を求める
        private Rect getRect()
        {
            // A new text or geometry is built only to measure it.
            return isTate ? getRect(null, makeTateGeometry()) : getRect(makeFormattedText(Brushes.Black), null);
        }

        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, Color, LabelColor, true);
        }

        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            // Gray drawing passes richColor as false, so rich text is also drawn in the gray text
            // color.
            drawProc(dc, mag, CommonUtils.GetGrayScaleColor(Color), CommonUtils.GetGrayScaleColor(LabelColor), false);
        }

        //richColor: 書式付きの文字を書式の色で描く
        private void drawProc(DrawingContext dc, double mag, Color textColor, Color labelColor, bool richColor)
        {
            if (!visible) {
                return;
            }
            Geometry tate = isTate ? makeTateGeometry() : null;
            // Rich text keeps its own colors only in normal drawing; in all other cases the whole
            // text gets textColor.
            FormattedText ft = isTate ? null : makeFormattedText(richColor && !string.IsNullOrEmpty(RichText) ? null : new SolidColorBrush(textColor));
            Rect rect = getRect(ft, tate);
            // Everything below is drawn in the unrotated box and turned about Location by Angle
            // converted to degrees.
            dc.PushTransform(new RotateTransform(Angle * 180 / Math.PI, Location.X, Location.Y));
            if (isFringing) {
                dc.DrawRectangle(new SolidColorBrush(labelColor), null, rect);
            }
            if (isFraming) {
                dc.DrawRectangle(null, new Pen(new SolidColorBrush(textColor), mag), rect);
            }
            // The opacity applies only to the text; the label and frame drawn above stay opaque.
            dc.PushOpacity(FontTransparency);
            if (tate != null) {
                // Vertical text is a single geometry, so it can have only one brush: the first
                // run's foreground when rich colors are used, otherwise textColor.
                Brush richBrush = richColor && getRichDocument() is FlowDocument rd ? FlowDocumentExtensions.GetRunsAndParagraphs(rd).OfType<Run>().FirstOrDefault()?.Foreground : null;
                dc.DrawGeometry(richBrush ?? new SolidColorBrush(textColor), null, tate);
            }
            else {
                dc.DrawText(ft, rect.TopLeft);
            }
            // The two Pops undo the opacity and then the rotation, in the reverse order of the
            // pushes.
            dc.Pop();
            dc.Pop();
        }

        public int getFilterType(CadFigure.Layer layer)
        {
            // Text on the dimension layer is filtered together with dimensions; all other text
            // uses the text filter.
            if (drawLayer == CadFigure.Layer.Dimension) {
                return FilterType.Sunpou.MaskBit();
            }
            return FilterType.Moji.MaskBit();
        }

        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
            // The SVG text carries only the display string, font family and size, fill color,
            // opacity and rotation.
            SvgText text = new SvgText(getDispText());
            text.X.Add(new SvgUnit((float)Location.X));
            // SVG y is the baseline, so it is set half a font size below Location.
            text.Y.Add(new SvgUnit((float)(Location.Y + fontSize / 2)));
            text.FontSize = new SvgUnit((float)fontSize);
            text.FontFamily = fontName;
            text.TextAnchor = SvgTextAnchor.Middle;
            text.Fill = new SvgColourServer(System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B));
            text.FillOpacity = (float)FontTransparency;
            text.Transforms = new SvgTransformCollection();
            text.Transforms.Add(new SvgRotate((float)(Angle * 180 / Math.PI), (float)Location.X, (float)Location.Y));
            return text;
        }

        //文字の枠(回転込み)を求める
        public override Geometry getGeometry()
        {
            // This is the same box used for drawing and Select, rotated about Location.
            return new RectangleGeometry(getRect(), 0, 0, new RotateTransform(Angle * 180 / Math.PI, Location.X, Location.Y));
        }

        //データを回転、拡大縮小、移動する
        public override void transform(Matrix mt)
        {
            // The text's direction vector is rotated rather than the angle, so any rotation,
            // scaling or skew in mt is reflected in the new angle.
            Vector v = mt.Transform(new Vector(Math.Cos(Angle), Math.Sin(Angle)));
            // 鏡映(反転)では向きを逆にして、文字が逆さまにならないようにする
            if (mt.Determinant < 0) v = -v;
            Location = mt.Transform(Location);
            // Example: Angle 0 under a mirror about the y axis gives v (-1,0), which is negated to
            // (1,0), so Angle stays 0 and the text still reads left to right.
            Angle = Math.Atan2(v.Y, v.X);
        }

        //文字の枠の中(誤差er)なら選択
        public override bool Select(Point po, double er)
        {
            Rect rect = getRect();
            rect.Inflate(er, er);
            Matrix mt = Matrix.Identity;
            // Rotate the point back by −Angle about Location so it can be tested against the
            // unrotated box, which is grown by er on each side.
            mt.RotateAt(-Angle * 180 / Math.PI, Location.X, Location.Y);
            return rect.Contains(mt.Transform(po));
        }
    }
}

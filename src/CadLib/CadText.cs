using IxbeZo.Constants;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using Svg;
using Svg.Transforms;
using System;
using System.ComponentModel;
using System.Globalization;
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

        /// <summary>
        /// 文字のフォント. 設定すると書体、サイズ、太さ、スタイル、色、縦書きを文字に写す(保存は写した値で行う).
        /// </summary>
        [XmlIgnore] public CadFont cadFont
        {
            get => font;
            set {
                font = value;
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

        //表示する文字列(Textが空なら書式付きの文字から取り出す、縦書きは1文字ずつ改行)
        private string getDispText()
        {
            string s = Text;
            if (string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(RichText)) {
                if (XamlReader.Parse(RichText) is FlowDocument fd) {
                    s = TextUtils.GetText(fd).TrimEnd('\r', '\n');
                }
            }
            s = s ?? "";
            if (isTate) {
                s = string.Join("\n", s.Replace("\r", "").ToCharArray());
            }
            return s;
        }

        //描画用の文字を作る
        private FormattedText makeFormattedText(Brush brush)
        {
            FormattedText ft = new FormattedText(getDispText(), CultureInfo.GetCultureInfo("ja-JP"), FlowDirection.LeftToRight,
                new Typeface(new FontFamily(fontName), fontStyle, fontWeight, FontStretches.Normal), fontSize > 0 ? fontSize : 1, brush, 1.0);
            //行の揃えは文字全体の幅の中で行う
            ft.MaxTextWidth = Math.Ceiling(ft.WidthIncludingTrailingWhitespace) + 1;
            ft.TextAlignment = TextAlignment;
            if (isUnderline) {
                ft.SetTextDecorations(TextDecorations.Underline);
            }
            return ft;
        }

        //回す前の文字の枠
        private Rect getRect(FormattedText ft)
        {
            return new Rect(Location.X - ft.MaxTextWidth / 2, Location.Y - ft.Height / 2, ft.MaxTextWidth, ft.Height);
        }

        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, Color, LabelColor);
        }

        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, CommonUtils.GetGrayScaleColor(Color), CommonUtils.GetGrayScaleColor(LabelColor));
        }

        private void drawProc(DrawingContext dc, double mag, Color textColor, Color labelColor)
        {
            if (!visible) {
                return;
            }
            Brush brush = new SolidColorBrush(textColor) { Opacity = FontTransparency };
            FormattedText ft = makeFormattedText(brush);
            Rect rect = getRect(ft);
            dc.PushTransform(new RotateTransform(Angle * 180 / Math.PI, Location.X, Location.Y));
            if (isFringing) {
                dc.DrawRectangle(new SolidColorBrush(labelColor), null, rect);
            }
            if (isFraming) {
                dc.DrawRectangle(null, new Pen(new SolidColorBrush(textColor), mag), rect);
            }
            dc.DrawText(ft, rect.TopLeft);
            dc.Pop();
        }

        public int getFilterType(CadFigure.Layer layer)
        {
            if (drawLayer == CadFigure.Layer.Dimension) {
                return FilterType.Sunpou.MaskBit();
            }
            return FilterType.Moji.MaskBit();
        }

        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
            SvgText text = new SvgText(getDispText());
            text.X.Add(new SvgUnit((float)Location.X));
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
            Rect rect = getRect(makeFormattedText(Brushes.Black));
            return new RectangleGeometry(rect, 0, 0, new RotateTransform(Angle * 180 / Math.PI, Location.X, Location.Y));
        }

        //データを回転、拡大縮小、移動する
        public override void transform(Matrix mt)
        {
            Vector v = mt.Transform(new Vector(Math.Cos(Angle), Math.Sin(Angle)));
            Location = mt.Transform(Location);
            Angle = Math.Atan2(v.Y, v.X);
        }

        //文字の枠の中(誤差er)なら選択
        public override bool Select(Point po, double er)
        {
            Rect rect = getRect(makeFormattedText(Brushes.Black));
            rect.Inflate(er, er);
            Matrix mt = Matrix.Identity;
            mt.RotateAt(-Angle * 180 / Math.PI, Location.X, Location.Y);
            return rect.Contains(mt.Transform(po));
        }
    }
}

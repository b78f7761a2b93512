/*
 * Holds how one shape is stroked and filled, and draws or exports it. drawProc fills first, lays
 * hatching or tatami over the fill, strokes the outline, then adds end markers on open lines.
 * makeFillBrush chooses the fill brush: floor texture image first, then gradient, then solid
 * colour. On the floor layer during image output, the fill style from CadSetting overrides these
 * choices. Images and tatami figures are kept in static caches shared by all instances. makeSvg
 * maps the same attributes onto an SVG path.
 */
using IxbeZo.Constants;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using Svg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 線と塗りの描画属性（ペン、塗り、端点の形、ハッチ、グラデーション、床画像）と、
    /// それを使った1つの図形の描画.
    /// </summary>
    [Serializable]
    public class CadDrawAttr
    {
        //線種の一覧(selectedPenDashの番号、ペンの太さに対する比率)
        private static readonly double[][] dashPatterns = {
            null,                               //0 実線
            new double[] { 8, 4 },              //1 長い破線
            new double[] { 1, 2 },              //2 点線
            new double[] { 4, 2 },              //3 破線
            new double[] { 4, 2, 1, 2 },        //4 一点鎖線
            new double[] { 4, 2, 1, 2, 1, 2 },  //5 二点鎖線
            new double[] { 2, 2 },              //6 細かい破線
        };

        //読み込んだ床画像と畳図形
        private static readonly Dictionary<string, ImageSource> imageCache = new();
        /// <summary>
        /// Keyed by image name and by tatami file path. Misses are stored as null so a missing file
        /// is not looked up again, and nothing in this class removes entries.
        /// </summary>
        private static readonly Dictionary<string, CadFigure> tatamiCache = new();

        //線の太さ(図面の単位)
        [XmlAttribute] public double PenSize = 1;

        //線の色
        [XmlIgnore] public Color color = Colors.Black;

        /// <summary>
        /// The colour is serialised in its string form through this property. The setter parses it
        /// with ColorConverter, which throws on a string it cannot read.
        /// </summary>
        [XmlAttribute("Color")] public string xml_color {
            get => color.ToString();
            set => color = (Color)ColorConverter.ConvertFromString(value);
        }

        //塗りの色
        [XmlIgnore] public Color fillColor = Colors.White;

        [XmlAttribute("FillColor")] public string xml_fillColor {
            get => fillColor.ToString();
            set => fillColor = (Color)ColorConverter.ConvertFromString(value);
        }

        //塗るかどうか
        [XmlAttribute] public bool isFill;

        //線種の番号(0は実線、負は選択表示などの点線)
        [XmlAttribute] public int selectedPenDash;

        /// <summary>
        /// Passed straight to the WPF Pen. dashCap shapes each dash, so it only shows on dashed
        /// line types.
        /// </summary>
        [XmlAttribute] public PenLineCap startCap = PenLineCap.Flat;
        [XmlAttribute] public PenLineCap endCap = PenLineCap.Flat;
        [XmlAttribute] public PenLineCap dashCap = PenLineCap.Flat;
        [XmlAttribute] public PenLineJoin join = PenLineJoin.Miter;

        //始点と終点の形(矢印など)
        [XmlAttribute] public LineType startStyle = LineType.None;
        [XmlAttribute] public LineType endStyle = LineType.None;

        //塗りの不透明度(0～1)
        [XmlAttribute] public double opacity = 1;

        //塗りのグラデーション(なしはnull)
        public CadGradation gradation;

        //塗りのハッチ・畳(なしはnull)
        public CadHatching hatching;

        //床画像のファイル名(なしはnull)
        [XmlAttribute] public string imageName;

        //この属性を描くレイヤー(CadDraws.setAttrが設定)
        [XmlAttribute] public CadFigure.Layer layer = CadFigure.Layer.none;

        //この属性で描く辺の壁消し種別(部分壁の属性のとき)
        [XmlAttribute] public KabeDeleteType strokeType = KabeDeleteType.None;

        //クローンを作る
        public CadDrawAttr clone()
        {
            // MemberwiseClone is shallow, so gradation and hatching are cloned separately.
            // Otherwise the copy would share them with the original, and editing one would change
            // both.
            CadDrawAttr c = (CadDrawAttr)MemberwiseClone();
            c.gradation = gradation?.clone();
            c.hatching = hatching?.clone();
            return c;
        }

        //図形を描画する
        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc, CadGeometry geo, Geometry g)
        {
            drawProc(dc, mag, layer, doc, geo, g, false);
        }

        //灰色で図形を描画する
        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc, CadGeometry geo, Geometry g)
        {
            drawProc(dc, mag, layer, doc, geo, g, true);
        }

        /// <summary>
        /// The gray path paints the fill as a greyscale solid of fillColor, ignoring image,
        /// gradient and hatching, and also greys the line colour.
        /// </summary>
        private void drawProc(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc, CadGeometry geo, Geometry g, bool gray)
        {
            if (g == null) {
                return;
            }
            //塗り
            if (isFill) {
                Brush brush = gray ? CommonUtils.GetGrayScaleBrush(new SolidColorBrush(fillColor)) : makeFillBrush(doc, layer);
                // Opacity applies to the fill brush only; the outline keeps just its colour's
                // alpha.
                brush.Opacity = opacity;
                dc.DrawGeometry(brush, null, g);
                if (!gray && hatching != null) {
                    drawHatch(dc, mag, layer, doc, geo, g);
                }
            }
            //線(太さ0は線なし)
            if (PenSize > 0) {
                Brush lineBrush = new SolidColorBrush(gray ? CommonUtils.GetGrayScaleColor(color) : color);
                Pen pen = makePen(lineBrush, mag);
                dc.DrawGeometry(null, pen, g);
                // End markers are sized from the pen's final thickness, after the one-pixel
                // minimum in makePen.
                drawEnds(dc, lineBrush, pen.Thickness, geo);
            }
        }

        //ペンを作る(画面で1ドットより細くしない)
        private Pen makePen(Brush brush, double mag)
        {
            // The width is at least mag, which is one screen pixel. For example, PenSize 0.2 with
            // mag 0.5 gives 0.5.
            Pen pen = new Pen(brush, Math.Max(PenSize, mag)) {
                StartLineCap = startCap,
                EndLineCap = endCap,
                DashCap = dashCap,
                LineJoin = join
            };
            double[] dash = getDash();
            if (dash != null) {
                // WPF dash lengths are multiples of the pen thickness, so pattern 1 (8, 4) with
                // thickness 2 draws 16 on and 8 off.
                pen.DashStyle = new DashStyle(dash, 0);
            }
            return pen;
        }

        //線種の点線パターンを求める
        private double[] getDash()
        {
            // Negative numbers give the dotted pattern 2. Numbers past the end of the table give
            // null, which draws a solid line.
            if (selectedPenDash < 0) {
                return dashPatterns[2];     //選択表示などは点線
            }
            return selectedPenDash < dashPatterns.Length ? dashPatterns[selectedPenDash] : null;
        }

        //画像出力の床の表示(画像出力の床でなければリアル)
        private static HeyaStyleType getFillStyle(CadDoc doc, CadFigure.Layer layer)
        {
            // Only the floor layer during image output uses PrintFillStyle. A null doc and every
            // other case count as Real.
            return doc?.IsImageOutput == true && layer == CadFigure.Layer.Floor ? (HeyaStyleType)doc.CadSetting.PrintFillStyle : HeyaStyleType.Real;
        }

        //塗りの色(画像出力の床の表示がモノクロの床は白)
        public Color getFillColor(CadDoc doc, CadFigure.Layer layer)
        {
            return getFillStyle(doc, layer) == HeyaStyleType.Monochrome ? Colors.White : fillColor;
        }

        //塗りのブラシを作る(床画像、グラデーション、単色の順).
        //画像出力の床は床の表示で塗る(床画像はリアルで床の模様を出すときだけ、カラーとモノクロはグラデーションなし、モノクロは白、グラデーションは白へのグラデーション)
        private Brush makeFillBrush(CadDoc doc, CadFigure.Layer layer)
        {
            HeyaStyleType style = getFillStyle(doc, layer);
            GradationStyleType direction = gradation?.Direction ?? GradationStyleType.Non;
            // Colour and monochrome output drop the gradient. Gradient output adds a vertical
            // gradient when the attribute has none.
            if (style == HeyaStyleType.Color || style == HeyaStyleType.Monochrome) {
                direction = GradationStyleType.Non;
            } else if (style == HeyaStyleType.Gradation && direction == GradationStyleType.Non) {
                direction = GradationStyleType.Vertical;
            }
            // The texture is used only in Real style with an image name. During image output it is
            // used only when PrintFloorPattern is not false, so null counts as allowed. A missing
            // image falls through to the gradient or solid fill.
            if (style == HeyaStyleType.Real && imageName != null && (doc?.IsImageOutput != true || doc.CadSetting?.PrintFloorPattern != false)) {
                ImageSource img = loadImage(imageName);
                if (img != null) {
                    // The tile is one module square in drawing units, or 910 when the setting is
                    // missing or not positive, so the texture repeats every module.
                    double module = doc?.CadSetting?.Module > 0 ? doc.CadSetting.Module : 910;
                    return new ImageBrush(img) {
                        TileMode = TileMode.Tile,
                        ViewportUnits = BrushMappingMode.Absolute,
                        Viewport = new Rect(0, 0, module, module)
                    };
                }
            }
            // Gradients run from fillColor to white. The radial radii are the differences between
            // the end and start points returned by GetGradationPoint.
            if (direction != GradationStyleType.Non) {
                StartEndPoint se = CadGradation.GetGradationPoint(direction);
                if (direction == GradationStyleType.Radial) {
                    return new RadialGradientBrush(fillColor, Colors.White) {
                        Center = se.StartPoint,
                        GradientOrigin = se.StartPoint,
                        RadiusX = se.EndPoint.X - se.StartPoint.X,
                        RadiusY = se.EndPoint.Y - se.StartPoint.Y
                    };
                }
                return new LinearGradientBrush(fillColor, Colors.White, se.StartPoint, se.EndPoint);
            }
            // getFillColor turns the solid fill white for monochrome image output.
            return new SolidColorBrush(getFillColor(doc, layer));
        }

        //テクスチャーフォルダの床画像を読む(ないときはnull)
        private static ImageSource loadImage(string name)
        {
            if (imageCache.TryGetValue(name, out ImageSource img)) {
                return img;
            }
            // A null data folder becomes an empty string, which gives a path relative to the
            // working folder.
            string path = Path.Combine(CommonUtils.GetDataDirectoryPath() ?? "", CommonConst.TEXTURE_FOLDER, name);
            if (File.Exists(path)) {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole file at EndInit, so the file is not kept open. Freeze
                // makes the bitmap usable from other threads.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(path);
                bmp.EndInit();
                bmp.Freeze();
                img = bmp;
            }
            // Null is cached for missing files as well.
            imageCache[name] = img;
            return img;
        }

        //ハッチ・畳を図形の中に描く(画像出力の畳は出力の設定で描く)
        private void drawHatch(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc, CadGeometry geo, Geometry g)
        {
            // None draws nothing. The three tatami styles go to drawTatami when geometry is given
            // and image output allows tatami. All other styles draw lines clipped to the shape.
            switch (hatching.HatchStyle) {
            case HatchingStyleType.None:
                return;
            case HatchingStyleType.Tatami:
            case HatchingStyleType.RyukyuTatami:
            case HatchingStyleType.MigiTomoe:
                if ((doc?.IsImageOutput != true || doc.CadSetting?.PrintTatami != false) && geo != null) {
                    drawTatami(dc, mag, layer, doc, geo);
                }
                return;
            }
            Pen pen = hatching.getPen();
            // Hatch lines are one screen pixel wide, whatever the width of the hatching pen.
            pen.Thickness = mag;
            // The clip keeps lines computed over the bounding box inside the shape. The Pop below
            // must pair with it.
            dc.PushClip(g);
            foreach (StartEndPoint l in hatching.getPoints(g.Bounds, hatching.HatchStyle)) {
                dc.DrawLine(pen, l.StartPoint, l.EndPoint);
            }
            dc.Pop();
        }

        //畳の割付図形を部屋の長辺に合わせて描く
        private void drawTatami(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc, CadGeometry geo)
        {
            List<Point> points = geo.Points.Select(x => x.Point).ToList();
            double module = doc?.CadSetting?.Module > 0 ? doc.CadSetting.Module : 910;
            //畳の数の10倍(1畳は1モジュール×2モジュール)
            int jou10 = (int)Math.Round(Math.Abs(geo.area()) / (module * module * 2) * 10);
            // RyukyuTatami reads from its own folder; Tatami and MigiTomoe share the Tatami
            // folder.
            string folder = Path.Combine(CommonUtils.GetDataDirectoryPath() ?? "", hatching.HatchStyle == HatchingStyleType.RyukyuTatami ? "RyukyuTatami" : "Tatami");
            TatamiData data = hatching.getTatamiData(points, folder, jou10);
            if (data?.Name == null) {
                return;
            }
            if (!tatamiCache.TryGetValue(data.Name, out CadFigure fig)) {
                fig = File.Exists(data.Name) ? CadFigure.Load(data.Name) : null;
                tatamiCache[data.Name] = fig;
            }
            // TatamiFile records the chosen file even when that file could not be loaded.
            hatching.TatamiFile = data.Name;
            if (fig == null) {
                return;
            }
            //長辺を図形のX方向、短辺をY方向に合わせる
            Rect bound = fig.getBound();
            Vector longSide = data.EndPoint - data.StartPoint;
            double shortLength = Math.Abs(geo.area()) / longSide.Length;
            Rect gb = geo.getBound();
            // side is -1 when the cross product of the long side and the vector from its start to
            // the room's bounding-box centre is negative. It mirrors the figure's Y so the mats
            // lie on the room side of the long side.
            Point center = new Point(gb.X + gb.Width / 2, gb.Y + gb.Height / 2);
            //部屋の内側が長辺の左右どちらにあるかでY方向を反転する
            double side = Vector.CrossProduct(longSide, center - data.StartPoint) < 0 ? -1 : 1;
            // Fits the tatami figure's bounds onto the room in four steps. The bounds' corner
            // moves to the origin. X is scaled to the long side's length and Y to the area divided
            // by that length, which is the short side for a rectangle. The result is rotated to
            // the long side's angle and moved to its start point. Example: a long side of 3640
            // along X, an area of 3640 × 2730 and figure bounds of 100 × 75 give scales 36.4 and
            // 36.4 with no rotation.
            Matrix mt = Matrix.Identity;
            mt.Translate(-bound.X, -bound.Y);
            mt.Scale(longSide.Length / bound.Width, side * shortLength / bound.Height);
            mt.Rotate(Math.Atan2(longSide.Y, longSide.X) * 180 / Math.PI);
            mt.Translate(data.StartPoint.X, data.StartPoint.Y);
            dc.PushTransform(new MatrixTransform(mt));
            foreach (CadElement ce in fig.items) {
                if (ce is ICadDrawable drawable) {
                    drawable.draw(dc, mag, layer, doc);
                }
            }
            dc.Pop();
        }

        //開いた線の始点と終点に端点の形を描く
        private void drawEnds(DrawingContext dc, Brush brush, double thickness, CadGeometry geo)
        {
            // Closed shapes, null geometry and lines with fewer than two points get no markers.
            // Each end's direction comes from its neighbouring point.
            if (geo == null || geo.loop || geo.Points.Count < 2) {
                return;
            }
            int last = geo.Points.Count - 1;
            drawEnd(dc, brush, thickness, startStyle, geo.Points[0].Point, geo.Points[1].Point);
            drawEnd(dc, brush, thickness, endStyle, geo.Points[last].Point, geo.Points[last - 1].Point);
        }

        //端点の形を1つ描く(大きさはペンの太さの8倍)
        private static void drawEnd(DrawingContext dc, Brush brush, double thickness, LineType style, Point tip, Point from)
        {
            // Coincident points give no direction to normalise, so no marker is drawn.
            if (style == LineType.None || tip == from) {
                return;
            }
            // Markers scale with the pen. Thickness 2 gives size 16, so a triangle is 16 long and
            // 2 × 16/3 ≈ 10.7 wide.
            double size = thickness * 8;
            Vector dir = tip - from;
            dir.Normalize();
            Vector n = new Vector(-dir.Y, dir.X);
            Pen pen = new Pen(brush, thickness);
            switch (style) {
            case LineType.Triangle:
                dc.DrawGeometry(brush, pen, polygon(tip, tip - dir * size + n * size / 3, tip - dir * size - n * size / 3));
                break;
            case LineType.Wide:
            case LineType.Narrow:
                {
                    double w = style == LineType.Wide ? size / 2 : size / 4;
                    dc.DrawLine(pen, tip, tip - dir * size + n * w);
                    dc.DrawLine(pen, tip, tip - dir * size - n * w);
                }
                break;
            case LineType.Square:
            case LineType.SunpouSquare:
                {
                    // The square's corners are tip ± dir·h ± n·h, so it is centred on the tip,
                    // aligned with the line and 2h wide: size/2 for Square, size/4 for
                    // SunpouSquare.
                    double h = style == LineType.Square ? size / 4 : size / 8;
                    dc.DrawGeometry(brush, null, polygon(tip + (dir + n) * h, tip + (-dir + n) * h, tip - (dir + n) * h, tip + (dir - n) * h));
                }
                break;
            case LineType.Circle:
                dc.DrawEllipse(brush, null, tip, size / 4, size / 4);
                break;
            case LineType.WhiteCircle:
                // Circle is filled with the line colour and has no outline. WhiteCircle is white
                // with the line as its outline.
                dc.DrawEllipse(Brushes.White, pen, tip, size / 4, size / 4);
                break;
            }
        }

        private static Geometry polygon(params Point[] pts)
        {
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open()) {
                // The figure is closed and filled, so DrawGeometry can fill it with the brush.
                ctx.BeginFigure(pts[0], true, true);
                ctx.PolyLineTo(pts.Skip(1).ToList(), true, false);
            }
            return sg;
        }

        //SVGのパスに属性を付ける(Layer.noneは塗り(paintの色、ないときは塗りの色)、それ以外は線)
        public Svg.SvgElement makeSvg(CadFigure.Layer layer, SvgPath path, CadGeometry geo, double mag, Color? paint = null)
        {
            if (layer == CadFigure.Layer.none) {
                // FillOpacity multiplies opacity by the colour's alpha. Opacity 0.5 with alpha 255
                // gives 0.5; with alpha 128 it gives about 0.25.
                Color fill = paint ?? fillColor;
                path.Fill = new SvgColourServer(toDrawingColor(fill));
                path.FillOpacity = (float)(opacity * fill.A / 255.0);
                path.Stroke = SvgPaintServer.None;
                return path;
            }
            // Uses the same one-pixel minimum as makePen. SVG dash lengths are absolute, so the
            // pattern is multiplied by the width here. Only startCap is mapped, because an SVG
            // path has a single line cap.
            double width = Math.Max(PenSize, mag);
            path.Fill = SvgPaintServer.None;
            path.Stroke = new SvgColourServer(toDrawingColor(color));
            path.StrokeOpacity = color.A / 255f;
            path.StrokeWidth = new SvgUnit((float)width);
            path.StrokeLineCap = startCap == PenLineCap.Round ? SvgStrokeLineCap.Round : startCap == PenLineCap.Square ? SvgStrokeLineCap.Square : SvgStrokeLineCap.Butt;
            path.StrokeLineJoin = join == PenLineJoin.Round ? SvgStrokeLineJoin.Round : join == PenLineJoin.Bevel ? SvgStrokeLineJoin.Bevel : SvgStrokeLineJoin.Miter;
            double[] dash = getDash();
            if (dash != null) {
                SvgUnitCollection dashes = new SvgUnitCollection();
                dashes.AddRange(dash.Select(x => new SvgUnit((float)(x * width))));
                path.StrokeDashArray = dashes;
            }
            return path;
        }

        private static System.Drawing.Color toDrawingColor(Color c)
        {
            // Converts to the System.Drawing colour type that the Svg library uses, keeping alpha.
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}

/*
 * Places a reusable figure in the plan as one part: the figure's own bounds are scaled to Width
 * and Height, pinned to location at the corner or edge chosen by posType, turned by angle and
 * optionally pushed off by an offset. makeMatrix builds that placement. Drawing, gray drawing, SVG
 * export, selection outlines and bound points feed it an offset that starts as getOffp's unit step
 * and is usually converted by the document figure's convBihinKijyun. The figure's bounds are
 * cached in bound and refreshed by initialize and SetRect. transform rewrites location, size and
 * angle and leaves the figure's shapes untouched. The kind of part comes from group or from the
 * leading folder of relativePath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using Svg;

namespace IxbeZo.CadLib
{
    [Serializable]
    public class CadBihin : CadElement, ICadDrawable, ICadSVG
    {
        /// <summary>
        /// Read by getFilterType only when relativePath is null; its first backslash-separated
        /// segment then decides between Gaikou and Bihin.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Name")] public string name { get; set; }
        [System.Xml.Serialization.XmlAttribute] public PosType posType { get; set; }
        [System.Xml.Serialization.XmlIgnore] public Point location { get; set; }
        /// <summary>
        /// location is XmlIgnore, so this property carries it through the Point TypeConverter with
        /// the invariant culture, and a saved file reads back the same whatever the machine's
        /// number format.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Location")] public string xml_location
        {
            get
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                return tc.ConvertToInvariantString(this.location);
            }
            set
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                this.location = (Point)tc.ConvertFromInvariantString(value);
            }
        }
        /// <summary>
        /// Radians, since it goes straight into Math.Cos and Math.Sin; the figure turns about the
        /// anchor at location.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Angle")] public double angle { get; set; }
        /// <summary>
        /// makeMatrix scales the figure bounds to this size, so a negative Width or Height mirrors
        /// the part on that axis; transform keeps the sign.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public double Width { get; set; }
        [System.Xml.Serialization.XmlAttribute] public double Height { get; set; }
        public CadFigure figure { get; set; }
        [System.Xml.Serialization.XmlAttribute] public bool offx { get; set; }       //ＷＩＤＴＨ反転
        [System.Xml.Serialization.XmlAttribute] public bool offy { get; set; }       //HEIGHT反転
        /// <summary>
        /// When false, makeMatrix ignores the offset handed to it and the anchor sits exactly on
        /// location.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public bool kabeoff = true;
        /// <summary>
        /// Figure file path below the data directory, set by initialize(path); the is... tests read
        /// its text when group does not decide.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public string relativePath;
        [System.Xml.Serialization.XmlAttribute] public bihinGroup group = bihinGroup.unknown;
        /// <summary>
        /// Offset getGeometry passes to makeMatrix instead of one converted through the document.
        /// </summary>
        private Point offp = new Point(-1, -1);
        /// <summary>
        /// Cached figure.getBound(); Rect.Empty means not computed yet, and makeMatrix fills it on
        /// first use.
        /// </summary>
        private Rect bound = Rect.Empty;

		/// <summary>
		/// 標準形状を保持しておいて、毎回の計算を避けるためのキャッシュ
		/// </summary>
		private DrawingGroup dg;
		/// <summary>
		/// Settings captured by setMode when dg is built; needRemake compares them with the current
		/// ones to tell whether the cache is stale.
		/// </summary>
		private HeyaStyleType colorMode;
		private bool isHatch;
		private bool isTatami;

        public CadBihin()
        {
            drawLayer = CadFigure.Layer.Joinery;
            selectLayer = drawLayer;            
        }
        /// <summary>
        /// Each figure item is cloned into a new CadFigure with the same name, so editing the
        /// copy's shapes leaves this part alone; bound and dg start fresh on the clone.
        /// </summary>
        public override CadElement clone()
        {
            CadBihin rc = new CadBihin();
            this.copyTo(rc);
            rc.name = this.name;
            rc.posType = this.posType;
            rc.location = this.location;
            rc.angle = this.angle;
            rc.Width = this.Width;
            rc.Height = this.Height;
            CadFigure fig = new CadFigure();
            fig.name = this.figure.name;
            this.figure.items.ForEach(ce => {
                CadElement cce = ce.clone();
                fig.items.Add(cce);
            });
            rc.figure = fig;
            rc.drawLayer = this.drawLayer;
            rc.selectLayer = this.selectLayer;
            rc.offx = this.offx;
            rc.offy = this.offy;
            rc.kabeoff = this.kabeoff;
            rc.relativePath = this.relativePath;
            rc.group = this.group;
            return rc;
        }
        /// <summary>
        /// The double parameters hide the bool properties offx and offy. Example: bounds
        /// (10,20)-(100,80), Width 900, Height 600, center_center, no offset: m0 moves the corner
        /// to 0,0, m1 scales by 10 to 900 by 600, m2 puts the centre (450,300) on the origin, m3
        /// turns it and m4 moves it to location.
        /// </summary>
        public Matrix makeMatrix(double offx, double offy) //実際描画の時に使用する。
        {
            if(this.bound == Rect.Empty && figure != null) this.bound = figure.getBound();

            //スケール
            double mag_x = Width / bound.Width;
            double mag_y = Height / bound.Height;
            //回転書く
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);
            // 0,0から絶対座標に持っていく
            double centerx = 0;
            double endy = 0; // 下側が図形そのものなので
            double ox;
            double oy;
            if (this.kabeoff)
            {
                ox = offx;
                oy = offy;
            }
            else
            {
                ox = oy = 0;
            }
            // A negative size flips the figure through m1, so the matching offset is negated to
            // keep pointing at the same side of the mirrored shape.
            if (Width < 0)
            {
                ox *= -1;
            }
            if (Height < 0)
            {
                oy *= -1;
            }
            // Picks which point of the scaled shape lands on location; values not listed keep both
            // zero, like left_top. With Width -900 and center_center, centerx is -450, still the
            // middle of the mirrored span.
            switch (posType)
            {
                case PosType.left_top: break;
                case PosType.left_center: endy = Height / 2; break;
                case PosType.left_bottom: endy = Height; break;
                case PosType.center_center: centerx = Width / 2; endy = Height / 2; break;
                case PosType.center_top: centerx = Width / 2; break;
                case PosType.center_bottom: centerx = Width / 2; endy = Height; break;
                case PosType.right_top: centerx = Width; break;
                case PosType.right_center: centerx = Width; endy = Height / 2; break;
                case PosType.right_bottom: centerx = Width; endy = Height; break;
            }

            //移動行列
            Matrix m0 = new Matrix(1, 0, 0, 1, -bound.Left, -bound.Top);
            Matrix m1 = new Matrix(mag_x, 0, 0, mag_y, 0, 0);
            Matrix m2 = new Matrix(1, 0, 0, 1, -centerx - ox, -endy - oy);
            Matrix m3 = new Matrix(cos, sin, -sin, cos, 0, 0);
            Matrix m4 = new Matrix(1, 0, 0, 1, location.X, location.Y);

            // Multiply(a, b) applies a first, so points pass m0 to m4 in order; scaling happens
            // before the turn.
            return Matrix.Multiply(Matrix.Multiply(Matrix.Multiply(Matrix.Multiply(m0, m1), m2), m3), m4);
        }

		/// <summary>
		/// True when dg is missing or the floor style, floor pattern or tatami setting differs from
		/// what setMode last recorded.
		/// </summary>
		private bool needRemake()
		{
            return dg == null
            || colorMode != (HeyaStyleType)AppStorage.Instance.CadSetting.RoomFloorStyle
            || isHatch != (SettingsStorage.Instance.UserSetting.Room_floor_pattern != 0)
            || isTatami != (SettingsStorage.Instance.UserSetting.Room_tatami != 0);
        }

		/// <summary>
		/// Records the current settings so needRemake reports false until one of them changes or dg
		/// is cleared.
		/// </summary>
		private void setMode()
        {
            colorMode = (HeyaStyleType)AppStorage.Instance.CadSetting.RoomFloorStyle;
            isHatch = SettingsStorage.Instance.UserSetting.Room_floor_pattern != 0;
            isTatami = SettingsStorage.Instance.UserSetting.Room_tatami != 0;
        }

        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc cad)
        {	
            drawProc(dc, mag, layer, cad, (cce, d, m, l, c) => cce.draw(d, m, l, c));
        }

        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc cad)
        {
            drawProc(dc, mag, layer, cad, (cce, d, m, l, c) => cce.drawGray(d, m, l, c));
        }

        /// <summary>
        /// Lets draw and drawGray share one traversal, differing only in which method runs on each
        /// leaf.
        /// </summary>
        delegate void drawSubCallBack(ICadDrawable cce, DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc);

        private void drawProc(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc cad, drawSubCallBack callback)
        {
            if (figure == null) return;
            // A point 100 units along angle gives convBihinKijyun the part's direction; the other
            // placement methods build it the same way.
            Point rot = new Point(location.X + 100 * Math.Cos(angle), location.Y + 100 * Math.Sin(angle));
            Point abs = getOffp(posType);
            abs = cad.Figure.convBihinKijyun(location, rot, abs);
            Matrix mt = this.makeMatrix(abs.X, abs.Y);
            // Children draw in figure coordinates under this transform; the Pop below must pair
            // with it or later drawing inherits it.
            dc.PushTransform(new MatrixTransform(mt));

            //シンボルの場合はCLで切って同じスケールで描画
            if (this.isSymbol())
            {
                // シンボルは全部描画
                foreach (CadElement ce in this.figure.items)
                {
                    // Symbol children always get scale 1.0 and the Dimension layer whatever mag is
                    // passed; other parts use the Exterior layer and the caller's mag.
                    this.drawSub(ce, dc, 1.0, CadFigure.Layer.Dimension, cad, callback);
                }
            }
            else
            {
                foreach (CadElement ce in this.figure.items)
                {
                    this.drawSub(ce, dc, mag, CadFigure.Layer.Exterior, cad, callback);
                }
			}

            dc.Pop();
        }

        /// <summary>
        /// Groups are opened recursively so only leaves are drawn, all with the same matrix, mag
        /// and layer; leaves that are not ICadDrawable are skipped.
        /// </summary>
        private void drawSub(CadElement ce, DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc cad, drawSubCallBack callback)
        {
            if (ce is CadGroup)
            {
	            foreach(CadElement c in ((CadGroup)ce).Items)
                {
                    this.drawSub(c, dc, mag, layer, cad, callback);
                }
            }
            else if (ce is ICadDrawable drawable) //ConvPointはFigureで面とかを捻じ曲げるから使わない。被ったらダメだけど
            {
                callback((ICadDrawable)ce, dc, mag, layer, cad);
            }
        }

        /// <summary>
        /// Refreshes cached bounds after the figure changes, keeping Width and Height, and clears
        /// dg.
        /// </summary>
        public void initialize()
        {
            this.bound = figure.getBound();

			this.dg = null;

		}
        /// <summary>
        /// Sets the placed size to the figure's own bounds, so bounds 90 by 60 give Width 90 and
        /// Height 60, a scale of 1.
        /// </summary>
        public void initialize(string path)
        {
            Rect bound = figure.getBound();
            this.Width = bound.Width;
            this.Height = bound.Height;
            if (path != null)
            {
                // Only the data directory plus separator is removed, so a file under it becomes a
                // path such as 柱\柱.fig, which isHasira recognises; other paths stay unchanged.
                this.relativePath = path.Replace(CommonUtils.GetDataDirectoryPath() + System.IO.Path.DirectorySeparatorChar, "");
            }
            this.bound = figure.getBound();
            this.dg = null;
        }

        public override void modified()
        {
            this.dg = null;
        }

        /// <summary>
        /// group is checked first; an unknown group falls back to the leading folder of
        /// relativePath, as in isSymbol and isHasira.
        /// </summary>
        public bool isGaikou()
        {
            if (group == bihinGroup.gaikou) return true;
            else if (relativePath != null && relativePath.StartsWith("外構")) return true;
            return false;
        }

        public bool isSymbol()
        {
            if (group == bihinGroup.houi) return true;
            else if (relativePath != null && relativePath.StartsWith("シンボル")) return true;
            return false;
        }

        public bool isHasira()
        {
            if (group == bihinGroup.hasira) return true;
            else if (relativePath != null && relativePath.StartsWith("柱")) return true;
            return false;
        }

        /// <summary>
        /// Here the path only has to contain 階段 somewhere, so a stair filed under another folder
        /// also counts.
        /// </summary>
        public bool isKaidan()
        {
            if (group == bihinGroup.kaidan) return true;
            else if (relativePath != null && relativePath.Contains("階段")) return true;
            return false;
        }

        /// <summary>
        /// The first matching test wins, in the order gaikou, symbol, pillar, stair; pillars report
        /// FilterType.Kabe. The result goes through MaskBit.
        /// </summary>
        public int getFilterType(CadFigure.Layer layer)
        {
            FilterType ft;
            if (relativePath == null && name != null) // 外構とは限らない・・・
            {
                if (name.Split('\\')[0] == "外構部品")
                {
                    ft = FilterType.Gaikou;
                }
                else
                {
                    ft = FilterType.Bihin;
                }
            }
            else if (isGaikou())
            {
                ft = FilterType.Gaikou;
            }
            else if (isSymbol())
            {
                ft = FilterType.Houi;
            }
            else if (isHasira())
            {
                ft = FilterType.Kabe;
            }
            else if (isKaidan())
            {
                ft = FilterType.Kaidan;
            }
            else
            {
                ft = FilterType.Bihin;
            }
            return ft.MaskBit();
        }
        /// <summary>
        /// No relativePath counts as a bihin; a path starting with 備品 counts unless it contains 階段;
        /// any other path counts only when group is bihin.
        /// </summary>
        public bool isBihin()
        {
            if (relativePath == null) return true;
            if (relativePath.Substring(0, 2) == "備品") return !relativePath.Contains("階段");
            if (group == bihinGroup.bihin) return true;
            return false;
        }

        /// <summary>
        /// Closed, filled quadrilateral from the transformed corners of the figure bounds, using
        /// offp rather than a document conversion.
        /// </summary>
        public override Geometry getGeometry()
        {
            if (this.figure == null) return null;
            Rect rect = figure.getBound();
            MatrixTransform mt = new MatrixTransform(makeMatrix(offp.X, offp.Y));
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext sgctx = sg.Open())
            {
                sgctx.BeginFigure(mt.Transform(new Point(rect.Left, rect.Top)), true, true);
                sgctx.LineTo(mt.Transform(new Point(rect.Right, rect.Top)), true, false);
                sgctx.LineTo(mt.Transform(new Point(rect.Right, rect.Bottom)), true, false);
                sgctx.LineTo(mt.Transform(new Point(rect.Left, rect.Bottom)), true, false);
            }
            return sg;
        }
        /// <summary>
        /// The part is rebuilt from three points, location, one Width along the angle and one
        /// Height across it; each is transformed and size and angle are read back, so rotation,
        /// scaling and mirroring carry over.
        /// </summary>
        public override void transform(Matrix mt)
        {
            //座標２点から位置、角度、横幅を得る
            Point p2 = new Point(this.location.X + Math.Cos(this.angle) * Math.Abs(Width), this.location.Y + Math.Sin(this.angle) * Math.Abs(Width));
            Point p3 = new Point(this.location.X - Math.Sin(this.angle) * this.Height, this.location.Y + Math.Cos(this.angle) * this.Height);
            this.location = mt.Transform(this.location);
            p2 = mt.Transform(p2);
            p3 = mt.Transform(p3);
            // Distances are positive, so the old signs are reapplied to keep an existing mirror.
            this.Width = CadCom.dist(p2, this.location) * Math.Sign(Width);
            this.Height = CadCom.dist(p3, this.location) * Math.Sign(Height);

            Vector v = new Vector(p2.X - this.location.X, p2.Y - this.location.Y);
            v.Normalize();
            this.angle = Math.Atan2(v.Y, v.X);
            // A negative M11 times M22 counts as a mirror. Example: mirroring in x with angle 0
            // and Width 100 at (0,0) sends p2 to (-100,0), so angle becomes π; negating Height
            // keeps the height side pointing where p3 went.
            if (mt.M11 * mt.M22 < 0)
            {
                this.Height *= -1; // （左右反転した）
            }
        }

        public CadGeometry getCadGeometry()
        {
            return null;
        }

        /// <summary>
        /// Selection outline: bounds go through the placement matrix, then through the caller's
        /// view transform trans, into a blue dashed polygon.
        /// </summary>
        public System.Windows.Shapes.Shape getShape(Transform trans, CadFigure fig)
        {
            if (this.figure == null) return null;
            Point rot = new Point(100 * Math.Cos(angle) + location.X, 100 * Math.Sin(angle) + location.Y);
            Point abs = getOffp(posType);
            abs = fig.convBihinKijyun(location, rot, abs);
            Matrix mt = this.makeMatrix(abs.X, abs.Y);
            Rect r = this.figure.getBound();
            PointCollection pc = new PointCollection();
            pc.Add(trans.Transform(mt.Transform(r.TopLeft)));
            pc.Add(trans.Transform(mt.Transform(r.TopRight)));
            pc.Add(trans.Transform(mt.Transform(r.BottomRight)));
            pc.Add(trans.Transform(mt.Transform(r.BottomLeft)));
            Polygon p = new Polygon()
            {
                Stroke = Brushes.Blue,
                StrokeDashArray = new DoubleCollection() { 2, 2 },
                StrokeThickness = 2,
                StrokeLineJoin = PenLineJoin.Round,
                Points = pc
            };
            return p;
        }
        /// <summary>
        /// Corners in the order top-left, top-right, bottom-right, bottom-left; with offset false
        /// the raw getOffp step is used.
        /// </summary>
        public Point[] getBoundPoints(CadFigure fig, bool offset)
        {
            if (this.figure == null) return null;
            Point rot = new Point(100 * Math.Cos(angle) + location.X, 100 * Math.Sin(angle) + location.Y);

            Point abs = getOffp(posType);

            if (offset)
            {
                abs = fig.convBihinKijyun(location, rot, abs);
            }

            // A component still at -1, as getOffp gives for left or top anchors, is treated as no
            // offset.
            if (abs.X == -1) { abs.X = 0; }     //ポーチ対策
            if (abs.Y == -1) { abs.Y = 0; }     //ポーチ対策

            Matrix mt = this.makeMatrix(abs.X, abs.Y);
            Rect r = this.figure.getBound();

            return new Point[] { mt.Transform(r.TopLeft), mt.Transform(r.TopRight), mt.Transform(r.BottomRight), mt.Transform(r.BottomLeft) };
        }

        public System.Windows.Point getOffsetPoint(CadFigure fig)
        {
            Point abs = getOffp(posType);
            Point rot = new Point(100 * Math.Cos(angle) + location.X, 100 * Math.Sin(angle) + location.Y);
            abs = fig.convBihinKijyun(location, rot, abs);
            return abs;
        }

        public void SetRect(Rect rect)
        {
            this.Height = rect.Height;
            this.Width = rect.Width;
            bound = this.figure.getBound();
        }
        public void SetRect(double width, double height)
        {
            this.Height = height;
            this.Width = width;
            bound = this.figure.getBound();
        }


        public enum bihinGroup { unknown, bihin, gaikou, houi, kaidan, hasira };

        /// <summary>
        /// Every path starts with 柱, so isHasira recognises parts loaded from them; unlisted types
        /// get the plain pillar.
        /// </summary>
        static public string GetHasiraPath(KabeHasiraInputType type)
        {
            switch (type)
            {
                case KabeHasiraInputType.HasiraPorch:
                    return @"柱\ポーチ柱.fig";
                case KabeHasiraInputType.HasiraFloor:
                    return @"柱\床柱.fig";
                case KabeHasiraInputType.HasiraPipe:
                    return @"柱\管柱.fig";
                case KabeHasiraInputType.HasiraKaidan:
                    return @"柱\階段柱.fig";
                case KabeHasiraInputType.HasiraTousi:
                    return @"柱\通し柱.fig";
                case KabeHasiraInputType.Hasira:
                default:
                    return @"柱\柱.fig";
            }
        }

        /// <summary>
        /// X is -1 left, 0 centre, 1 right; Y is -1 top, 0 centre, 1 bottom; right_bottom gives
        /// (1,1), center_center or any other value (0,0).
        /// </summary>
        public static Point getOffp(CadBihin.PosType posType)
        {
            switch (posType)
            {
                case CadBihin.PosType.left_top: return new Point(-1, -1);
                case CadBihin.PosType.center_top: return new Point(0, -1);
                case CadBihin.PosType.right_top: return new Point(1, -1);
                case CadBihin.PosType.right_center: return new Point(1, 0);
                case CadBihin.PosType.right_bottom: return new Point(1, 1);
                case CadBihin.PosType.center_bottom: return new Point(0, 1);
                case CadBihin.PosType.left_bottom: return new Point(-1, 1);
                case CadBihin.PosType.left_center: return new Point(-1, 0);
                default: return new Point(0, 0);
            }
        }

        /// <summary>
        /// Same placement and same symbol and layer choice as drawProc, with the matrix set on an
        /// SVG group that holds the figure's leaves.
        /// </summary>
        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
			Point rot = new Point(location.X + 100 * Math.Cos(angle), location.Y + 100 * Math.Sin(angle));
			Point abs = getOffp(posType);
			abs = doc.Figure.convBihinKijyun(location, rot, abs);
			Matrix mt = this.makeMatrix(abs.X, abs.Y);

			// Entries are rounded to eight decimals before the float conversion, in the SVG matrix
			// order a, b, c, d, e, f.
			var t = new List<float>
            {
                (float)Math.Round(mt.M11, 8),
                (float)Math.Round(mt.M12, 8),
                (float)Math.Round(mt.M21, 8),
                (float)Math.Round(mt.M22, 8),
                (float)Math.Round(mt.OffsetX, 8),
                (float)Math.Round(mt.OffsetY, 8)
            };

			var svgs = new SvgGroup();
            svgs.Transforms = new Svg.Transforms.SvgTransformCollection();
            svgs.Transforms.Add(new Svg.Transforms.SvgMatrix(t));

            //シンボルの場合はCLで切って同じスケールで描画

            if (this.isSymbol())
            {
	            // シンボルは全部描画
                foreach (CadElement ce in this.figure.items)
                {
                    this.svgSub(svgs, ce, CadFigure.Layer.Dimension, doc, 1.0);
                }
            }
            else
			{ 
	            foreach (CadElement ce in this.figure.items)
	            {
		            this.svgSub(svgs, ce, CadFigure.Layer.Exterior, doc, mag);
	            }
			}

			return svgs;
        }

        /// <summary>
        /// Each ICadDrawable leaf is cast to ICadSVG, so a drawable in the figure that lacks
        /// ICadSVG throws InvalidCastException.
        /// </summary>
        private void svgSub(SvgGroup svgs, CadElement ce, CadFigure.Layer layer, CadDoc doc, double mag)
        {
            if (ce is CadGroup group)
            {
                foreach (CadElement c in group.Items)
                {
                    this.svgSub(svgs, c, layer, doc, mag);
                }
            }
            else if (ce is ICadDrawable) //ConvPointはFigureで面とかを捻じ曲げるから使わない。被ったらダメだけど
            {
                svgs.Children.Add(((ICadSVG)ce).makeSvg(layer, doc, mag));
            }
        }
    }
}

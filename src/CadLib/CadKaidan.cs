/*
 * Draws a hand-drawn staircase along the polyline in geo. Two side lines are made by offsetting
 * the polyline to either side, and the outline between them is the stair shape. getSide picks the
 * offsets from Position and Width, with optional wall-thickness insets. DanArray interleaves
 * counts for points and edges. Each edge gets evenly spaced tread lines between flightStart and
 * flightEnd, and each inner bend with more than one step gets winder lines fanned from its inner
 * corner. Every draw, flightLength and getGeometry call rebuilds the side lines from the current
 * geometry. Mirroring swaps the left/right settings, and Select records the part it hit in
 * PartIndex.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 手書きの階段.
    /// geoは階段の線（Positionで中心、右端、左端）、点ごとと辺ごとの段数をDanArrayに持つ。
    /// 辺は段の線で、曲がりの点は回り段（段数1以下は踊り場）で描く
    /// </summary>
    [Serializable]
    public class CadKaidan : CadElement, ICadDrawable, ICadSVG
    {
        public delegate void DeselectedCallback(CadElement ce);

        /// <summary>
        /// Drawing and the outline need at least two points and no zero-length edge, as checked by
        /// hasShape.
        /// </summary>
        public CadGeometry geo;
        //階段の幅
        [XmlAttribute] public double Width { get; set; }
        //段数：点iは[2i]、辺iは[2i+1]
        public int[] DanArray { get; set; }
        //選択した部分（DanArrayの番号、-1は未選択）
        [XmlIgnore] public int PartIndex { get; set; } = -1;
        //切れ目の線
        [XmlAttribute] public KaidanCutType Cut { get; set; }
        //線の位置（中心、右端、左端）
        [XmlAttribute] public KaidanDrawType Position { get; set; }
        //塗りの色
        [XmlIgnore] public Color FillColor { get; set; } = Colors.Transparent;
        [XmlAttribute("FillColor")] public string xml_fillColor
        {
            get => FillColor.ToString();
            set => FillColor = (Color)ColorConverter.ConvertFromString(value);
        }
        //一間の段数
        [XmlAttribute] public int Ikken { get; set; }
        //曲がりの段数
        [XmlAttribute] public int Magari { get; set; }
        //上り方向を逆にする
        [XmlAttribute] public bool IsReversed { get; set; }
        //上り方向の矢印
        [XmlAttribute] public bool IsWithVector { get; set; }
        //幅を壁厚の半分ずつ内側に寄せる
        [XmlAttribute] public bool IsOffsetedWidth { get; set; }
        //始点と終点を壁厚の半分ずつ内側に寄せる
        [XmlAttribute] public bool IsOffsetedEdge { get; set; }

        /// <summary>
        /// 選択が外れたときに呼ばれる
        /// </summary>
        [XmlIgnore] public DeselectedCallback deselectedCallback;

        public CadKaidan()
        {
            drawLayer = CadFigure.Layer.Joinery;
            selectLayer = drawLayer;
        }

        public override CadElement clone()
        {
            CadKaidan c = new CadKaidan();
            copyTo(c);
            c.geo = geo?.clone();
            c.Width = Width;
            c.DanArray = (int[])DanArray?.Clone();
            c.Cut = Cut;
            c.Position = Position;
            c.FillColor = FillColor;
            c.Ikken = Ikken;
            c.Magari = Magari;
            c.IsReversed = IsReversed;
            c.IsWithVector = IsWithVector;
            c.IsOffsetedWidth = IsOffsetedWidth;
            c.IsOffsetedEdge = IsOffsetedEdge;
            return c;
        }

        /// <summary>
        /// 線から見た両側の端の位置（a は法線＋側＝右手側、b は－側）
        /// </summary>
        private void getSide(double kabew2, out double a, out double b)
        {
            // a and b are signed distances along normal(). Example: Width 900 centred gives a=450,
            // b=-450; with IsOffsetedWidth and kabew2=60 this becomes 390 and -390. Right puts the
            // line on the a edge with the stair on the negative side.
            switch (Position)
            {
                case KaidanDrawType.Right:
                    a = 0;
                    b = -Width;
                    break;
                case KaidanDrawType.Left:
                    a = Width;
                    b = 0;
                    break;
                default:
                    a = Width / 2;
                    b = -Width / 2;
                    break;
            }
            if (IsOffsetedWidth)
            {
                a -= kabew2;
                b += kabew2;
            }
        }

        private Vector dir(int i)
        {
            // A zero-length edge has no direction, which is why drawing checks hasShape and Select
            // skips such edges.
            Vector u = geo.Points[i + 1].Point - geo.Points[i].Point;
            u.Normalize();
            return u;
        }

        private static Vector normal(Vector u)
        {
            // Rotates u by +90 degrees: (1,0) becomes (0,1).
            return new Vector(-u.Y, u.X);
        }

        private int dan(int i)
        {
            // Missing entries count as zero steps, so a null or short DanArray draws no treads or
            // winders for those parts. With 3 points the layout is [p0, e0, p1, e1, p2].
            return (DanArray != null && i < DanArray.Length) ? DanArray[i] : 0;
        }

        /// <summary>
        /// 線をoだけ横にずらした線。曲がりは交点で、始点と終点はeだけ内側に寄せる
        /// </summary>
        private Point[] offsetLine(double o, double e)
        {
            // End points are pushed along their edge by e; interior points are the intersection of
            // the two offset edges, so the side lines meet in a miter.
            int n = geo.Points.Count;
            Point[] r = new Point[n];
            for (int i = 0; i < n; i++)
            {
                Point p = geo.Points[i].Point;
                if (i == 0)
                {
                    Vector u = dir(0);
                    r[i] = p + u * e + normal(u) * o;
                }
                else if (i == n - 1)
                {
                    Vector u = dir(n - 2);
                    r[i] = p - u * e + normal(u) * o;
                }
                else
                {
                    Vector u1 = dir(i - 1);
                    Vector u2 = dir(i);
                    Point q1 = p + normal(u1) * o;
                    Point q2 = p + normal(u2) * o;
                    Point cp = q2;
                    // If the offset edges do not intersect (crossPoint returns false), the point
                    // offset on the outgoing edge is used instead.
                    if (!CadCom.crossPoint(q1, q1 + u1, q2, q2 + u2, ref cp))
                    {
                        cp = q2;
                    }
                    r[i] = cp;
                }
            }
            return r;
        }

        //辺iの段の始まり（点iからの距離）
        private double flightStart(int i, Point[] A, Point[] B, double e)
        {
            // Past the first edge, treads start beyond both corners of the bend: the larger
            // projection of A[i] and B[i] onto the edge. For a right-angle bend with sides at
            // ±450, that is 450 from the bend point.
            if (i == 0) return e;
            Point p = geo.Points[i].Point;
            Vector u = dir(i);
            return Math.Max((A[i] - p) * u, (B[i] - p) * u);
        }

        //辺iの段の終わり（点iからの距離）
        private double flightEnd(int i, Point[] A, Point[] B, double e)
        {
            Point p = geo.Points[i].Point;
            Vector u = dir(i);
            // The last edge ends e short of its end point; other edges end at the nearer of the
            // next bend's two corners.
            if (i == geo.Points.Count - 2) return (geo.Points[i + 1].Point - p).Length - e;
            return Math.Min((A[i + 1] - p) * u, (B[i + 1] - p) * u);
        }

        /// <summary>
        /// 辺iの段を並べる長さ（描画と同じく、曲がりの角と端の寄せを除く）
        /// </summary>
        public double flightLength(int i, double kabew2)
        {
            double a, b;
            getSide(kabew2, out a, out b);
            double e = IsOffsetedEdge ? kabew2 : 0;
            Point[] A = offsetLine(a, e);
            Point[] B = offsetLine(b, e);
            // Example: a single 3000-long edge with e=60 starts at 60 and ends at 2940, giving
            // 2880.
            return flightEnd(i, A, B, e) - flightStart(i, A, B, e);
        }

        //２点以上で長さ0の辺が無いこと
        private bool hasShape()
        {
            // A null geo, fewer than two points, or any near-zero edge means nothing to draw or
            // outline.
            if (geo == null || geo.Points.Count < 2) return false;
            for (int i = 0; i + 1 < geo.Points.Count; i++)
            {
                if (CadCom.almostZero((geo.Points[i + 1].Point - geo.Points[i].Point).Length)) return false;
            }
            return true;
        }

        private static Geometry getOutline(Point[] A, Point[] B)
        {
            PathFigure outline = new PathFigure() { StartPoint = A[0], IsClosed = true };
            // The polygon runs forward along A and back along B, then closes, joining the two ends
            // of the stair.
            for (int i = 1; i < A.Length; i++) outline.Segments.Add(new LineSegment(A[i], true));
            for (int i = B.Length - 1; i >= 0; i--) outline.Segments.Add(new LineSegment(B[i], true));
            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(outline);
            return pg;
        }

        /// <summary>
        /// 外形（壁厚の寄せは含めない）
        /// </summary>
        public override Geometry getGeometry()
        {
            if (!hasShape()) return null;
            double a, b;
            getSide(0, out a, out b);
            return getOutline(offsetLine(a, 0), offsetLine(b, 0));
        }

        //階段を描画
        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, doc, Brushes.Black);
        }

        //灰色で階段を描画
        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, doc, Brushes.Gray);
        }

        /// <summary>
        /// 外形、段の線、回り段、切れ目の線、上り方向の矢印を描く
        /// </summary>
        private void drawProc(DrawingContext dc, double mag, CadDoc doc, Brush brush)
        {
            if (!visible || !hasShape()) return;
            int n = geo.Points.Count;
            // doc and its Figure must be set here, because the wall half-thickness comes from
            // them.
            double kabew2 = doc.Figure.Kabew2;
            double a, b;
            getSide(kabew2, out a, out b);
            double e = IsOffsetedEdge ? kabew2 : 0;
            Point[] A = offsetLine(a, e);
            Point[] B = offsetLine(b, e);
            // The pen width equals mag.
            Pen pen = new Pen(brush, mag);

            //外形
            dc.DrawGeometry(new SolidColorBrush(FillColor), pen, getOutline(A, B));

            //段の線
            for (int i = 0; i + 1 < n; i++)
            {
                // d steps give d+1 lines, end lines included. Example: d=4 over a flight from 0 to
                // 2000 draws lines at 0, 500, 1000, 1500 and 2000, each spanning from side b to
                // side a.
                int d = dan(2 * i + 1);
                if (d <= 0) continue;
                Point p = geo.Points[i].Point;
                Vector u = dir(i);
                Vector nr = normal(u);
                double s0 = flightStart(i, A, B, e);
                double s1 = flightEnd(i, A, B, e);
                for (int t = 0; t <= d; t++)
                {
                    double s = s0 + (s1 - s0) * t / d;
                    dc.DrawLine(pen, p + u * s + nr * a, p + u * s + nr * b);
                }
            }

            //回り段：内側の角から外側の線を等分する
            for (int j = 1; j + 1 < n; j++)
            {
                int m = dan(2 * j);
                // A count of 0 or 1 leaves the bend as a landing with no winder lines.
                if (m <= 1) continue;
                Vector u1 = dir(j - 1);
                Vector u2 = dir(j);
                // A positive cross product means the path turns toward the +normal (A) side, so
                // A[j] is the inner corner and the outer side is at offset b.
                bool innerA = Vector.CrossProduct(u1, u2) > 0;
                Point inner = innerA ? A[j] : B[j];
                double oo = innerA ? b : a;
                // The outer path runs from the previous flight's end, round the outer corner, to
                // the next flight's start, all on the outer side.
                Point[] outer = {
                    geo.Points[j - 1].Point + u1 * flightEnd(j - 1, A, B, e) + normal(u1) * oo,
                    innerA ? B[j] : A[j],
                    geo.Points[j].Point + u2 * flightStart(j, A, B, e) + normal(u2) * oo
                };
                double l1 = (outer[1] - outer[0]).Length;
                double l2 = (outer[2] - outer[1]).Length;
                for (int t = 1; t < m; t++)
                {
                    // The outer path is split into m equal lengths, giving m-1 lines. Example: m=3
                    // with l1=l2=450 puts points at 300 along the first leg and 150 along the
                    // second.
                    double l = (l1 + l2) * t / m;
                    Point q = (l <= l1) ? outer[0] + (outer[1] - outer[0]) * (l / l1)
                        : outer[1] + (outer[2] - outer[1]) * ((l - l1) / l2);
                    dc.DrawLine(pen, inner, q);
                }
            }

            //切れ目の線：線の長さの中ほど
            if (Cut != KaidanCutType.Non)
            {
                double total = 0;
                for (int i = 0; i + 1 < n; i++) total += (geo.Points[i + 1].Point - geo.Points[i].Point).Length;
                // The cut sits at half the total polyline length. The i+2==n test makes the last
                // edge take any remainder left by rounding.
                double rest = total / 2;
                for (int i = 0; i + 1 < n; i++)
                {
                    double len = (geo.Points[i + 1].Point - geo.Points[i].Point).Length;
                    if (rest <= len || i + 2 == n)
                    {
                        Point p = geo.Points[i].Point;
                        Vector u = dir(i);
                        Vector nr = normal(u);
                        // The diagonal leans by a quarter of the width: for width 900 one end sits
                        // 225 ahead of the midpoint and the other 225 behind.
                        double slant = (Cut == KaidanCutType.DiagonallyRight) ? (a - b) / 4
                            : (Cut == KaidanCutType.DiagonallyLeft) ? -(a - b) / 4 : 0;
                        dc.DrawLine(pen, p + u * (rest + slant) + nr * a, p + u * (rest - slant) + nr * b);
                        break;
                    }
                    rest -= len;
                }
            }

            //上り方向の矢印
            if (IsWithVector)
            {
                Point[] c = new Point[n];
                for (int i = 0; i < n; i++)
                {
                    // The centre line joins the midpoints of the side points. With IsReversed it
                    // is stored backwards, so the arrow points at the start.
                    c[IsReversed ? n - 1 - i : i] = new Point((A[i].X + B[i].X) / 2, (A[i].Y + B[i].Y) / 2);
                }
                for (int i = 0; i + 1 < n; i++) dc.DrawLine(pen, c[i], c[i + 1]);
                Vector v = c[n - 1] - c[n - 2];
                v.Normalize();
                // The arrowhead is a quarter of the stair width long, with each barb spread half
                // that to the side.
                double hs = (a - b) / 4;
                dc.DrawLine(pen, c[n - 1], c[n - 1] - v * hs + normal(v) * (hs / 2));
                dc.DrawLine(pen, c[n - 1], c[n - 1] - v * hs - normal(v) * (hs / 2));
            }
        }

        //階段をSVGにする(描画と同じ図形)
        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
            return CadElement.svgDrawn(this, layer, doc, mag);
        }

        //階段をフィルタする番号を求める
        public int getFilterType(CadFigure.Layer layer)
        {
            return FilterType.Kaidan.MaskBit();
        }

        /// <summary>
        /// 鏡映すると右と左が入れ替わる
        /// </summary>
        public override void transform(Matrix mt)
        {
            geo.transform(mt);
            // A negative determinant is a reflection, which flips left and right, so the side and
            // diagonal settings are swapped to keep the stair on the same physical side.
            if (mt.Determinant < 0)
            {
                if (Position == KaidanDrawType.Right) Position = KaidanDrawType.Left;
                else if (Position == KaidanDrawType.Left) Position = KaidanDrawType.Right;
                if (Cut == KaidanCutType.DiagonallyRight) Cut = KaidanCutType.DiagonallyLeft;
                else if (Cut == KaidanCutType.DiagonallyLeft) Cut = KaidanCutType.DiagonallyRight;
            }
        }

        /// <summary>
        /// 指示点が階段の上にあるか. 当たった部分をPartIndexにする（２つの辺に当たれば間の点）
        /// </summary>
        public override bool Select(Point po, double er)
        {
            // PartIndex is reset on every call, so a miss leaves it at -1.
            PartIndex = -1;
            if (geo == null) return false;
            double a, b;
            getSide(0, out a, out b);
            for (int i = 0; i + 1 < geo.Points.Count; i++)
            {
                Point p = geo.Points[i].Point;
                double len = (geo.Points[i + 1].Point - p).Length;
                if (CadCom.almostZero(len)) continue;
                Vector u = dir(i);
                // s is the distance along the edge and t the distance across it. A hit needs both
                // inside the edge band [0,len] by [b,a], widened by er.
                double s = (po - p) * u;
                double t = (po - p) * normal(u);
                if (s >= -er && s <= len + er && t >= b - er && t <= a + er)
                {
                    // If the previous edge was also hit, the point is near their shared bend, so
                    // the bend point is chosen. Example: hits on edges 0 and 1 turn PartIndex 1
                    // into 2.
                    if (i > 0 && PartIndex == 2 * i - 1)
                    {
                        PartIndex = 2 * i;
                        return true;
                    }
                    // Otherwise the first edge hit is kept.
                    if (PartIndex < 0) PartIndex = 2 * i + 1;
                }
            }
            return PartIndex >= 0;
        }
    }
}

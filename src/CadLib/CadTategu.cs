/*
 * Represents a door, window or opening placed by Geo on a wall centerline. drawProc first paints
 * white over the wall along the joinery's span. On the Joinery layer it then draws the symbol from
 * Tategu.getGeometry with a pen as wide as mag, plus optional frame lines across the wall at the
 * ends. Half the wall thickness is read from the figure's Kabew2 at each draw rather than stored.
 * transform moves Geo and swaps the direction code on a mirror.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 建具（ドア、窓、開口）.
    /// Geoは壁芯上の２点（角窓は始点、角、終点の３点）。壁は白で消してから記号を描く
    /// </summary>
    [Serializable]
    public class CadTategu : CadElement, ICadDrawable, ICadSVG, ICadGeometry
    {
        public CadGeometry Geo;
        //建具id（0は建具なし）
        [XmlAttribute] public int tateguId;
        [XmlAttribute] public string name;
        //方向コード（CadCom.getDirectionの値）
        [XmlAttribute] public int dc;
        [XmlAttribute] public string groupName;
        //雨戸
        [XmlAttribute] public bool isAmado;
        //格子
        [XmlAttribute] public bool isKousi;
        //中心線
        [XmlAttribute] public bool isCenter;
        //枠
        [XmlAttribute] public bool isFrame;
        //点線表示（上部の窓など）
        [XmlAttribute] public bool isUpside;
        //記号の中を白で塗る
        [XmlAttribute] public bool backWhite;

        public CadTategu()
        {
            // The element is drawn on both the joinery and white-wall layers but can be selected
            // only on the joinery layer.
            drawLayer = CadFigure.Layer.Joinery | CadFigure.Layer.Wall_White;
            selectLayer = CadFigure.Layer.Joinery;
        }

        public override CadElement clone()
        {
            CadTategu c = new CadTategu();
            copyTo(c);
            c.Geo = Geo?.clone();
            c.tateguId = tateguId;
            c.name = name;
            c.dc = dc;
            c.groupName = groupName;
            c.isAmado = isAmado;
            c.isKousi = isKousi;
            c.isCenter = isCenter;
            c.isFrame = isFrame;
            c.isUpside = isUpside;
            c.backWhite = backWhite;
            return c;
        }

        /// <summary>
        /// 角窓かどうか
        /// </summary>
        public bool isCornerWindow()
        {
            return Tategu.isCornerWindow(tateguId);
        }

        //使う点の数（角窓は３点、それ以外は２点）
        private int pointCount()
        {
            // Points beyond two, or three for a corner window, are ignored here; a Geo with fewer
            // points lowers the count, so one point gives 1 and the segment loops do not run.
            return Math.Min(Geo.Points.Count, isCornerWindow() ? 3 : 2);
        }

        private Point[] getPoints()
        {
            // Unlike pointCount, this passes every Geo point to the symbol builder.
            Point[] pts = new Point[Geo.Points.Count];
            for (int i = 0; i < pts.Length; i++)
            {
                pts[i] = Geo.Points[i].Point;
            }
            return pts;
        }

        /// <summary>
        /// 建具記号（図面座標）. kabew2は壁厚の半分
        /// </summary>
        public Geometry getGeometry(double kabew2)
        {
            // The symbol is built in drawing coordinates with an identity transform, from the
            // points, direction code and the shutter, lattice and center-line flags.
            return Tategu.getGeometry(kabew2, getPoints(), dc, tateguId, Transform.Identity, isAmado, isKousi, isCenter);
        }

        //図形を求める
        public override Geometry getGeometry()
        {
            return Geo.getPathDraw();
        }

        /// <summary>
        /// 建具の幅の壁（白で消す部分）
        /// </summary>
        private Geometry getWallGeometry(double kabew2)
        {
            GeometryGroup gg = new GeometryGroup();
            // One rectangle is made per consecutive pair of used points, so a corner window gets
            // two.
            for (int i = 0; i + 1 < pointCount(); i++)
            {
                Point sp = Geo.Points[i].Point;
                Point ep = Geo.Points[i + 1].Point;
                Vector n = ep - sp;
                // Coincident points have no direction and are skipped instead of normalizing a
                // zero vector.
                if (CadCom.almostZero(n.Length)) continue;
                n.Normalize();
                // Rotate the unit direction by 90 degrees and scale it to half the wall thickness.
                // Example: sp (0,0), ep (10,0) and kabew2 1.5 give n (0,1.5) and corners (0,1.5),
                // (10,1.5), (10,-1.5), (0,-1.5).
                n = new Vector(-n.Y, n.X) * kabew2;
                PathFigure f = new PathFigure() { StartPoint = sp + n, IsClosed = true };
                // The segments are not stroked, so only the fill of this outline shows.
                f.Segments.Add(new LineSegment(ep + n, false));
                f.Segments.Add(new LineSegment(ep - n, false));
                f.Segments.Add(new LineSegment(sp - n, false));
                PathGeometry pg = new PathGeometry();
                pg.Figures.Add(f);
                gg.Children.Add(pg);
            }
            return gg;
        }

        /// <summary>
        /// 枠：両端で壁厚を横切る線
        /// </summary>
        private Geometry getFrameGeometry(double kabew2)
        {
            GeometryGroup gg = new GeometryGroup();
            int last = pointCount() - 1;
            // Fewer than two used points give an empty frame.
            if (last < 1) return gg;
            Vector ns = Geo.Points[1].Point - Geo.Points[0].Point;
            Vector ne = Geo.Points[last].Point - Geo.Points[last - 1].Point;
            // A zero-length first or last segment also gives an empty frame, so no zero vector is
            // normalized.
            if (CadCom.almostZero(ns.Length) || CadCom.almostZero(ne.Length)) return gg;
            ns.Normalize();
            ne.Normalize();
            ns = new Vector(-ns.Y, ns.X) * kabew2;
            ne = new Vector(-ne.Y, ne.X) * kabew2;
            // Each frame line is 2 × kabew2 long, centered on the end point and perpendicular to
            // that end's segment.
            gg.Children.Add(new LineGeometry(Geo.Points[0].Point - ns, Geo.Points[0].Point + ns));
            gg.Children.Add(new LineGeometry(Geo.Points[last].Point - ne, Geo.Points[last].Point + ne));
            return gg;
        }

        //建具を描画
        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, layer, doc, Brushes.Black);
        }

        //灰色で建具を描画
        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            drawProc(dc, mag, layer, doc, Brushes.Gray);
        }

        /// <summary>
        /// Wall_Whiteでは建具の幅の壁を白で消し、Joineryでは壁の色によらず建具の幅の壁を白で消してから記号と枠を描く
        /// </summary>
        private void drawProc(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc, Brush brush)
        {
            // Nothing is drawn while the element is hidden, has no Geo, or has fewer than two
            // points.
            if (!visible || Geo == null || Geo.Points.Count < 2) return;
            // Half the wall thickness comes from the document's figure on every draw.
            double kabew2 = doc.Figure.Kabew2;
            // layer is a flag set and each bit is tested on its own, so a call with both bits runs
            // both blocks.
            if ((layer & CadFigure.Layer.Wall_White) != 0)
            {
                dc.DrawGeometry(Brushes.White, null, getWallGeometry(kabew2));
            }
            if ((layer & CadFigure.Layer.Joinery) != 0)
            {
                dc.DrawGeometry(Brushes.White, null, getWallGeometry(kabew2));
                // The pen width equals mag.
                Pen pen = new Pen(brush, mag);
                if (isUpside)
                {
                    pen.DashStyle = DashStyles.Dash;
                }
                // With backWhite the inside of the symbol is filled white; otherwise only its
                // outline is stroked, dashed when isUpside is set.
                dc.DrawGeometry(backWhite ? Brushes.White : null, pen, getGeometry(kabew2));
                if (isFrame)
                {
                    dc.DrawGeometry(null, new Pen(brush, mag), getFrameGeometry(kabew2));
                }
            }
        }

        //建具をSVGにする(描画と同じ図形)
        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
            return CadElement.svgDrawn(this, layer, doc, mag);
        }

        //建具をフィルタする番号を求める
        public int getFilterType(CadFigure.Layer layer)
        {
            // Only an exact Wall_White value gives the white-wall filter; every other value,
            // including combined flags, gives the joinery filter.
            if (layer == CadFigure.Layer.Wall_White)
            {
                return FilterType.KabeWhite.MaskBit();
            }
            return FilterType.Tategu.MaskBit();
        }

        /// <summary>
        /// 鏡映すると指示した側が入れ替わるので、方向コードの左右を反転する
        /// </summary>
        public override void transform(Matrix mt)
        {
            Geo.transform(mt);
            if (mt.Determinant < 0)
            {
                // XOR with 3 flips both low bits: 1 and 2 swap, and 0 and 3 swap.
                dc ^= 3;
            }
        }

        //建具が指示点で選択されているかどうか
        public override bool Select(Point po, double er)
        {
            // The element is hit when nearIndex finds an index within er of po; -1 means nothing
            // was found.
            return Geo.nearIndex(po, er) != -1;
        }

        public CadGeometry getCadGeometry()
        {
            return Geo;
        }

        public void setCadGeometry(CadGeometry cg)
        {
            Geo = cg;
        }

        public void setNotifyGeomChanged(NotifyGeomChanged callback)
        {
        }
    }
}

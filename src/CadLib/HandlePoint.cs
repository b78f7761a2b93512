/*
 * A WPF Shape that draws a small square or circle marker for a position on a CAD element, tells
 * its role through predicates on its handle type, hit-tests a click under a magnification factor,
 * and offers a static test of whether a polygon vertex makes its two adjoining segments cross the
 * outline. Point holds the position in the same coordinates that isClicked receives, apart from
 * the shape's own Width and Height, while index and ce are set by callers. crossCheck reads a
 * CadGeometry's Points and its getSegment list, tests the two segments meeting at the vertex
 * against each other and then against each listed segment, and returns at the first hit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// Handle Point（ハンドル点）
    /// Handle Point (control point)
    /// ハンドル点/Handle Point
    /// </summary>
    public class HandlePoint : Shape
    {
        /// <summary>
        /// 表示サイズ
        /// display size
        /// </summary>
        public double Size
        {
            // Size is backed by SizeProperty, but DefiningGeometry sizes the marker from Width and
            // Height, so setting Size alone does not change the drawn outline.
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// 学円形か四角形か
        /// Circle or rectangle
        /// </summary>
        public enum FormType
        {
            Rect,
            Circle
        };
        /// <summary>
        /// A plain property that defaults to Rect, the zero enum value; DefiningGeometry reads it
        /// each time the geometry is requested.
        /// </summary>
        public FormType Form { get; set; }

        /// <summary>
        /// ハンドル点の種類
        /// Control point type
        /// </summary>
        public enum HandleType
        {
            // 頂点（Vertex）
            Point,
            // 辺（Side）
            Middle,
            // 文字（Text）
            Text,
            // 四角形のハンドル。四隅（Square handles (corners)）
            TopLeft,TopRight,BottomLeft,BottomRight,
            // 上下左右の辺の中点（Midpoints of Top/Bottom/Left/Right edges）
            TopCenter,BottomCenter,LeftCenter,RightCenter,
            // 回転用ハンドル。リンゴ付近と回転可能四角付近（Rotation handles: near apple and near rotatable rectangle）
            RotHandle0,RotHandle1,
            // 中心点（Center）
            Anchor,
            // 寸法線（Dimension line）
            dim0,dim1
        };
        /// <summary>
        /// どの点か。敷地なら軒線かも
        /// Which point（can also be on edge?）
        /// </summary>
        public HandleType type;

        /// <summary>
        /// ハンドル点の位置
        /// Handle Position
        /// </summary>
        private Point point;
        /// <summary>
        /// The handle's centre, kept apart from the Shape layout size; isClicked measures click
        /// offsets from this value.
        /// </summary>
        public Point Point { get { return point; } set { point = value; } }
        /// <summary>
        /// インデックス、外から設定
        /// Index(set from outside)
        /// </summary>
        public int index;
        /// <summary>
        /// CadElement
        /// CadElement
        /// </summary>
        public CadElement ce;

        /// <summary>
        /// サイズプロパティ
        /// Size property
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(double), typeof(HandlePoint));

        /// <summary>
        /// 形を決めるパス
        /// Path defines form
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                if(Form == FormType.Circle)
                {
                    // The circle is 2 smaller than the square on each axis, for example 8 by 8 at
                    // the origin when Width and Height are 10.
                    return new EllipseGeometry(new Rect(0, 0, this.Width-2, this.Height-2));
                }
                else
                {
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        Rect square = new Rect(0, 0, Width, Height);
                        // The figure is begun filled and closed, so the side from BottomLeft back
                        // to TopLeft is added without a fourth LineTo.
                        context.BeginFigure(square.TopLeft, true, true);
                        context.LineTo(square.TopRight, true, false);
                        context.LineTo(square.BottomRight, true, false);
                        context.LineTo(square.BottomLeft, true, false);
                    }
                    return geometry;
                }
            }
        }

        /// <summary>
        /// 辺の中点？
        /// is middle point?
        /// </summary>
        /// <returns>中点か</returns>
        public bool isMiddle()
        {
            return (type == HandleType.Middle);
        }

        /// <summary>
        /// 頂点？
        /// is point?
        /// </summary>
        /// <returns>点か</returns>
        public bool isPoint()
        {
            // The generic vertex and the four rectangle corners count as points, while all
            // midpoints, rotation handles and the anchor do not.
            return (type == HandleType.Point ||
                    type == HandleType.TopLeft || type == HandleType.TopRight ||
                    type == HandleType.BottomLeft || type == HandleType.BottomRight);
        }
        /// <summary>
        /// 四角形の辺の点か？この時回転不可。
        /// Is this a point on a rectangle edge? Then can not rotate.
        /// </summary>
        /// <returns></returns>
        public bool isLineCenter()
        {
            // These are the rectangle's edge midpoints, a different set from the Middle type
            // tested by isMiddle.
            return (type == HandleType.TopCenter || type == HandleType.RightCenter || type == HandleType.LeftCenter || type == HandleType.BottomCenter);
        }
        /// <summary>
        /// 回転のやつか
        /// Is it a rotation handle?
        /// </summary>
        /// <returns></returns>
        public bool isRotPoint()
        {
            return (type == HandleType.RotHandle0 || type == HandleType.RotHandle1);
        }
        /// <summary>
        /// せつごうす
        /// Junction?
        /// </summary>
        /// <returns></returns>
        public bool isPivot()
        {
            return (type == HandleType.Anchor);
        }

        /// <summary>
        /// その位置が近いか？mag倍する
        /// Is that position close? Multiply by mag
        /// </summary>
        /// <param name="x">点の位置</param>
        /// <param name="y">点の位置</param>
        /// <param name="mag">倍率</param>
        /// <returns></returns>
        public bool isClicked(double x,double y,double mag)
        {
            // Offsets are scaled by mag before being compared with half the marker size, so the
            // hit box keeps the marker's own size at any zoom; with Point (100,50), mag 2 and
            // Width 10, x=102 gives rx=4 and a hit, x=103 gives 6 and a miss, and the bound itself
            // is inclusive.
            double rx = (x - this.point.X) * mag;
            double ry = (y - this.point.Y) * mag;
            return (Math.Abs(rx) <= this.Width / 2 &&
                    Math.Abs(ry) <= this.Height / 2);
        }

        /// <summary>
        /// 点が交差するかどうか
        /// Do the points intersect?
        /// </summary>
        /// <param name="cg">ジオメトリ</param>
        /// <param name="index">インデックス</param>
        /// <returns></returns>
        static public bool crossCheck(CadGeometry cg , int index)
        {
            // The modulo wrap needs at least one point, and index must lie within Points; for 4
            // points and index 0, pi is {3,1}, the previous and next vertices.
            int s = cg.Points.Count;
            // The loop below reads ss[i] for every i below s, so getSegment must return at least
            // as many segments as there are points.
            List<CadSegment> ss = cg.getSegment();
            int[] pi = { (index - 1 + s) % s, (index + 1) % s };
            CadSegment[] segs = new CadSegment[2];
            // The two adjoining segments are rebuilt from the current points, with segs[0] ending
            // at the vertex and segs[1] starting there.
            segs[0] = CadSegment.getSegment(cg.Points[pi[0]], cg.Points[index]);
            segs[1] = CadSegment.getSegment(cg.Points[index], cg.Points[pi[1]]);

            // 別の点と被るか
            // Does it overlap another point?
            if (segs[0] is CadArcSegment && segs[1] is CadArcSegment)
            {
                // Both adjoining arcs: each crossing of the full circles must lie strictly inside
                // both arcs, so their meeting at the shared vertex is not counted, while a second
                // crossing is.
                CadArcSegment seg0 = (CadArcSegment)segs[0];
                CadArcSegment seg1 = (CadArcSegment)segs[1];
                Point[] ps = CadCom.crossCircleAndCircle(seg0.cp, seg0.r, seg1.cp, seg1.r);
                foreach(Point p in ps)
                {
                    bool check0 = (seg0.isContainWithoutEdge(p));
                    bool check1 = (seg1.isContainWithoutEdge(p));
                    if(check0 && check1)
                    {
                        return true;
                    } // if
                } // foreach
            }
            else if (segs[0] is CadArcSegment || segs[1] is CadArcSegment)
            {
                // One adjoining arc and one line: the order in segs decides which one is cast to
                // which type.
                CadLineSegment lseg;
                CadArcSegment aseg;

                if(segs[0] is CadLineSegment)
                {
                    lseg = (CadLineSegment)segs[0];
                    aseg = (CadArcSegment)segs[1];
                }
                else
                {
                    aseg = (CadArcSegment)segs[0];
                    lseg = (CadLineSegment)segs[1];
                }
                // As with two arcs, the shared vertex is an endpoint of both segments and is
                // excluded by isContainWithoutEdge. Two adjoining lines get no direct test here.
                Point[] ps = CadCom.crossLineAndCircle(lseg.sp, lseg.ep, aseg.cp, aseg.r);
                foreach(Point p in ps)
                {
                    bool check0 = (aseg.isContainWithoutEdge(p));
                    bool check1 = (lseg.isContainWithoutEdge(p));
                    if(check0 && check1)
                    {
                        return true;
                    } // if
                } // foreach
            } // if

            for(int i = 0 ; i < s ; i++)
            {
                // Only the endpoint-coincidence test skips the entries at the previous index and
                // at index itself; the intersection tests below run for every i.
                if(i != pi[0] && i != index)
                {
                    // The vertex landing on an endpoint of another segment, within almostEqu
                    // tolerance, is reported as a crossing.
                    if (CadSegment.almostEqu(cg.Points[index].Point, ss[i].sp) ||
                        CadSegment.almostEqu(cg.Points[index].Point, ss[i].ep))
                    {
                        return true;
                    }
                }
                // Each of the two adjoining segments is tested against ss[i].
                for (int j = 0; j < 2; j++)
                {
                    CadSegment seg0 = segs[j];
                    CadSegment seg1 = ss[i];
                    // LineとLineの交点
                    // Intersection of Line and Line
                    if (seg0 is CadLineSegment && seg1 is CadLineSegment)
                    {
                        CadLineSegment lseg0 = (CadLineSegment)seg0;
                        CadLineSegment lseg1 = (CadLineSegment)seg1;
                        Point p = new Point();
                        // crossPoint fills p and returns whether the two lines meet.
                        if (CadCom.crossPoint(lseg0.sp, lseg0.ep, lseg1.sp, lseg1.ep, ref p))
                        {
                            // The adjoining segment accepts its own endpoints but ss[i] does not,
                            // so a hit at the far end of the moving segment counts while one at an
                            // end of ss[i] is ignored.
                            bool check0 = (lseg0.isContain(p));
                            bool check1 = (lseg1.isContainWithoutEdge(p));
                            if (check0 && check1)
                            {
                                return true;
                            } // if
                        } // if
                    } // if 

                    // ArcとArcの交点
                    // Intersection of Arc and Arc
                    else if (seg0 is CadArcSegment && seg1 is CadArcSegment)
                    {
                        CadArcSegment lseg0 = (CadArcSegment)seg0;
                        CadArcSegment lseg1 = (CadArcSegment)seg1;
                        // Either circle routine may return no points, and then the loop tests
                        // nothing.
                        Point[] ps = CadCom.crossCircleAndCircle(lseg0.cp, lseg0.r, lseg1.cp, lseg1.r);
                        foreach (Point p in ps)
                        {
                            bool check0 = (lseg0.isContain(p));
                            bool check1 = (lseg1.isContainWithoutEdge(p));
                            if (check0 && check1)
                            {
                                return true;
                            } // if
                        } // foreach
                    }
                    else
                    {
                        CadLineSegment lseg;
                        CadArcSegment aseg;

                        // seg0 may be either the line or the arc, so the casts follow its type.
                        if (seg0 is CadLineSegment)
                        {
                            lseg = (CadLineSegment)seg0;
                            aseg = (CadArcSegment)seg1;
                        }
                        else
                        {
                            aseg = (CadArcSegment)seg0;
                            lseg = (CadLineSegment)seg1;
                        }
                        Point[] ps = CadCom.crossLineAndCircle(lseg.sp, lseg.ep, aseg.cp, aseg.r);
                        foreach (Point p in ps)
                        {
                            // Here the arc includes its ends and the line excludes them, whichever
                            // of the two is the adjoining segment.
                            bool check0 = (aseg.isContain(p));
                            bool check1 = (lseg.isContainWithoutEdge(p));
                            if (check0 && check1)
                            {
                                return true;
                            } // if
                        }
                    }
                } // for
            }
            // No crossing, contact or coinciding endpoint was found for either adjoining segment.
            return false;
        } // func
    } // class
}

/*
 * Supplies a WPF Shape whose geometry is a polyline with open V-shaped arrowheads at one or both
 * ends. Derived classes fill the shared line figure and segment, and reading DefiningGeometry then
 * appends a head figure for each end that ArrowEnds selects, with only the end selected by
 * default. makeHead builds each head from the last two points at that end and reuses one
 * preallocated figure per end.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxbeZo.Utils
{
    /// <summary>
    /// 矢印付きの線の基底クラス. 派生クラスが線の頂点を pathfigLine と polysegLine に入れ、
    /// pathgeo に加えてから DefiningGeometry を呼ぶと矢印を加えて返す
    /// </summary>
    public abstract class ArrowLineBase : Shape
    {
        // 線と矢印をまとめる図形
        protected PathGeometry pathgeo;
        // 線の図形(始点)
        protected PathFigure pathfigLine;
        // 線の始点以外の頂点
        protected PolyLineSegment polysegLine;

        // 始点側と終点側の矢印
        private PathFigure pathfigHead1;
        private PathFigure pathfigHead2;

        // 矢印の開き角(度)と長さ
        private const double ArrowAngle = 45;
        /// <summary>
        /// Each barb is 12 units long and sits 22.5 degrees, half of ArrowAngle, away from the
        /// line.
        /// </summary>
        private const double ArrowLength = 12;

        public ArrowEnds ArrowEnds
        {
            get { return (ArrowEnds)GetValue(ArrowEndsProperty); }
            set { SetValue(ArrowEndsProperty, value); }
        }

        /// <summary>
        /// AffectsMeasure makes a change of ArrowEnds trigger a new measure pass for the shape.
        /// </summary>
        public static readonly DependencyProperty ArrowEndsProperty =
            DependencyProperty.Register("ArrowEnds", typeof(ArrowEnds), typeof(ArrowLineBase),
            new FrameworkPropertyMetadata(ArrowEnds.End, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public ArrowLineBase()
        {
            pathgeo = new PathGeometry();

            pathfigLine = new PathFigure();
            polysegLine = new PolyLineSegment();
            pathfigLine.Segments.Add(polysegLine);

            pathfigHead1 = new PathFigure();
            pathfigHead1.Segments.Add(new PolyLineSegment());
            pathfigHead2 = new PathFigure();
            pathfigHead2.Segments.Add(new PolyLineSegment());
        }

        // 線に矢印を加えた図形
        protected override Geometry DefiningGeometry
        {
            get
            {
                int count = polysegLine.Points.Count;
                if (count > 0)
                {
                    // ArrowEnds is tested bitwise, so a value holding both the Start and End bits
                    // gets both heads.
                    if ((ArrowEnds & ArrowEnds.Start) == ArrowEnds.Start)
                    {
                        pathgeo.Figures.Add(makeHead(pathfigHead1, polysegLine.Points[0], pathfigLine.StartPoint));
                    }
                    if ((ArrowEnds & ArrowEnds.End) == ArrowEnds.End)
                    {
                        // With a single point, the line runs from StartPoint to that point, so
                        // StartPoint serves as the point before the end.
                        Point from = (count == 1) ? pathfigLine.StartPoint : polysegLine.Points[count - 2];
                        pathgeo.Figures.Add(makeHead(pathfigHead2, from, polysegLine.Points[count - 1]));
                    }
                }
                // With no points, no head is added and pathgeo is returned holding only what the
                // derived class put in it.
                return pathgeo;
            }
        }

        // from から tip に向かう線の tip に付ける矢印
        private PathFigure makeHead(PathFigure fig, Point from, Point tip)
        {
            // v points back from tip along the line and is scaled to 12; rotating it by +22.5
            // degrees, then by a net -22.5, gives the two barbs. For from (0,0) and tip (100,0), v
            // is (-12,0) and the barbs land near (88.91,-4.59) and (88.91,4.59).
            Vector v = from - tip;
            v.Normalize();
            v *= ArrowLength;

            Matrix m = Matrix.Identity;
            m.Rotate(ArrowAngle / 2);
            fig.StartPoint = tip + v * m;

            PolyLineSegment seg = (PolyLineSegment)fig.Segments[0];
            seg.Points.Clear();
            seg.Points.Add(tip);
            m.Rotate(-ArrowAngle);
            seg.Points.Add(tip + v * m);
            return fig;
        }
    }
}

/*
 * A WPF Shape whose outline is a closed chain of line segments through the points in its Points
 * dependency property. Setting that property triggers a new measure and render, and the outline is
 * then rebuilt from the current points.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// ポイントに連動して図形表示できるクラス
    /// </summary>
    public sealed class VariablePolline : Shape
    {
        /// <summary>
        /// Pointsのプロパティ
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
          DependencyProperty.Register(
            "Points",
            typeof(PointCollection),
            typeof(VariablePolline),
            new FrameworkPropertyMetadata(
              null,
              (FrameworkPropertyMetadataOptions.AffectsMeasure |
               FrameworkPropertyMetadataOptions.AffectsRender)));

        public PointCollection Points
        {
            get
            {
                return (PointCollection)GetValue(PointsProperty);
            }
            set
            {
                SetValue(PointsProperty, value);
            }
        }

        /// <summary>
        /// A new geometry is built on each read, with one LineGeometry per point joining it to the
        /// next. A null collection or fewer than two points gives an empty geometry.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                PathGeometry geometry = new PathGeometry();
                if (Points != null)
                {
                    int c = Points.Count;
                    if (c >= 2)
                    {
                        for (int i = 0; i < c; i++)
                        {
                            Point p1 = Points[i % c];
                            // The modulo wraps the last index back to 0. With 3 points the
                            // segments are 0-1, 1-2 and 2-0; with 2 points the same segment is
                            // added twice.
                            Point p2 = Points[(i + 1) % c];
                            LineGeometry l = new LineGeometry(p1, p2);
                            geometry.AddGeometry(l);
                        }
                    }
                }
                return geometry;
            }
        }
    }

}

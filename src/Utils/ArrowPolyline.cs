using System.Windows;
using System.Windows.Media;


namespace IxbeZo.Utils
{
    // The Polyline uses a PointCollection as the data the model contains
    // the view (ArrowPolyline) only reveals/exposes the contained model's points property
    public class ArrowPolyline : ArrowLineBase
    {

        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Points.
        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(PointCollection), typeof(ArrowPolyline),
            new FrameworkPropertyMetadata((PointCollection)null, FrameworkPropertyMetadataOptions.AffectsMeasure));



        public ArrowPolyline()
        {
            // initialize with empty points not null
            this.Points = new PointCollection();
        }

        // always resolve the points into a geometry and return
        protected override Geometry DefiningGeometry
        {
            // This runs each time WPF asks for the geometry, so the whole figure is rebuilt from
            // Points rather than updated in place.
            get
            {
                // clear out the old figures.
                pathgeo.Figures.Clear();

                // With no points the geometry is returned without figures, so nothing is drawn.
                if (this.Points.Count > 0)
                {

                    // add the first point
                    pathfigLine.StartPoint = this.Points[0];

                    // add segments clear out the polyseg
                    polysegLine.Points.Clear();
                    // Index 0 is already the figure's start point, so segments begin at 1; a
                    // single point gives a figure with no segments.
                    for (int i = 1; i < this.Points.Count; i++)
                    {
                        polysegLine.Points.Add(this.Points[i]);
                    }

                    // add our line segment
                    pathgeo.Figures.Add(pathfigLine);
                }

                // return the path geometry
                return base.DefiningGeometry;
            }
        }

    }
}

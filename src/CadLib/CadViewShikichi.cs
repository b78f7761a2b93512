/*
 * Extends CadView with the site-polygon editing operation ShikichiOp and with the undoable
 * commands that change a CadFigure. ShikichiOp works on `points` and on the static `links` and
 * `areas`. newLabels draws the links on the canvas. modifyMes moves points so drawn lengths match
 * entered lengths. ShikichiData deep-copies points, links and area positions so they can be
 * restored later. Each command class does its change in execCommand against the figure passed to
 * its constructor. ModifyCadGeometryCommand and RotateCommand also snapshot geometry around an
 * edit, and ModifyCadGeometryCommand pushes itself onto the figure's command stack.
 */
using IxbeZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace IxbeZo.CadLib
{
    public partial class CadView : UserControl
    {
        public partial class ShikichiOp : BasePolygonOp2, IViewBound, IContextMenu
        {
            /// <summary>
            /// Edit states that opState takes. update has cases for only the first three, so in
            /// InputNumber its switch does nothing.
            /// </summary>
            enum State
            {
                AddPoint, Select, LineEnd, InputNumber
            }

            /// <summary>
            /// Counter behind newLabel's "Label_n" names. It is static, so numbering continues
            /// across instances and is never reset here.
            /// </summary>
            private static int count = 0;
            /// <summary>
            /// Links shared by all ShikichiOp instances. Each link's `il` holds indices into
            /// `points`. Two indices form an edge with a length label. Three indices draw a dashed
            /// line from the first point to the line through the other two.
            /// </summary>
            private static ShikichiUserControlViewModel.LinkCollection links = new ShikichiUserControlViewModel.LinkCollection();
            /// <summary>
            /// CadArea objects belonging to three-point links. modifyMes replaces entries in place,
            /// keeping their positions.
            /// </summary>
            private static ObservableCollection<CadArea> areas = new ObservableCollection<CadArea>();

            private static int commandProcessing = 0;

            public void newLabels()
            {
                // Per-point count of links with a positive length. Every index in a link's `il`
                // must be below points.Count, or this array and the `points` lookups below throw.
                int[] icount = new int[points.Count];
                foreach (CadLink a in links)
                {
                    if (a.length > 0.0 && a.il.Length == 2)
                    {  
                        icount[a.il[0]]++;
                        icount[a.il[1]]++;
                    }
                }
                foreach (CadLink a in links)
                {
                    if (a.il.Length == 2)
                    {
                        // Endpoints go through conv before use as canvas coordinates. The
                        // model-space points are kept separately for the distance check below.
                        Point apt = conv(points[a.il[0]].Point), bpt = conv(points[a.il[1]].Point);
                        // Selected links are drawn magenta at 2 px, others black at 1 px. The
                        // link's tag is copied to the line and the label so the deferred pass
                        // below can find its label.
                        Line l = new Line()
                        {
                            StrokeThickness = a.isSelected ? 2 : 1,
                            Stroke = a.isSelected ? Brushes.Magenta : Brushes.Black,
                            X1 = apt.X,
                            Y1 = apt.Y,
                            X2 = bpt.X,
                            Y2 = bpt.Y,
                            Tag = a.tag
                        };

                        control.canvas.Children.Add(l);
                        // Distance in model units between the endpoints. The label turns magenta
                        // when it differs from the entered length by more than 1.0. For example,
                        // entered 5000 with d 5000.8 stays blue, while d 5002 is magenta.
                        double d = CadCom.dist(points[a.il[0]].Point, points[a.il[1]].Point);
                        // Font and box size are multiplied by the view's horizontal scale M11, so
                        // the label keeps a fixed size in model units. At M11 0.05 the font is 15,
                        // the width 90 and the height 30.
                        Label lab = new Label()
                        {
                            Foreground = Math.Abs(d - a.length)>1.0? Brushes.Magenta:Brushes.Blue,
                            Content = a.lengthValue,
                            FontSize = 300 * control.tf.Value.M11,
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                            Width = 300 * control.tf.Value.M11 * 6,
                            Height = 300 * control.tf.Value.M11 * 2,
                            Background = new SolidColorBrush(Color.FromArgb(0x96, 255, 255, 255)),

                            Padding = new Thickness(0),
                            Margin = new Thickness(0),
                            Tag = a.tag
                        };
                        control.canvas.Children.Add(lab);
                        Point mp = CadCom.lineCenter(apt, bpt);
                        // The first centering uses the Width and Height set above, because
                        // ActualWidth and ActualHeight are still zero before layout. The deferred
                        // pass re-centers with the measured size.
                        Canvas.SetLeft(lab, mp.X - lab.Width / 2);
                        Canvas.SetTop(lab, mp.Y - lab.Height / 2);


                        // A click lays the shared textBox exactly over this label with its text
                        // selected and focused. lastLabel records which label is being edited. The
                        // closure captures this label's midpoint `mp`.
                        lab.MouseDown += (s, e) =>
                        {
                            lastLabel = lab;
                            textBox.Text = lab.Content.ToString();
                            textBox.FontSize = lab.FontSize;
                            textBox.Width = lab.ActualWidth;
                            textBox.Height = lab.ActualHeight;
                            textBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            textBox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                            Canvas.SetLeft(textBox, mp.X - lab.ActualWidth / 2);
                            Canvas.SetTop(textBox, mp.Y - lab.ActualHeight / 2);
                            // Z-index 1 lifts the text box above the lines and labels, which keep
                            // the default 0.
                            textBox.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 1);
                            textBox.Visibility = Visibility.Visible;
                            textBox.SelectAll();

                            textBox.Focus();
                        };                    
                    }
                    else if( a.il.Length == 3)
                    {
                        // Three-point link: A is the first index, and B and C define a line.
                        // getOnLinePoint replaces the copy of A's coordinates with a point on that
                        // line. The dashed line from A is drawn only when that call returns true.
                        Point A = points[a.il[0]].Point, B = points[a.il[1]].Point, C = points[a.il[2]].Point;

                        double p, q, r, nx = A.X, ny = A.Y;
                        CadCom.getLineParams(B, C, out p, out q, out r);
                        if (CadCom.getOnLinePoint(p, q, r, ref nx, ref ny))
                        {
                            Point apt = conv(A), bpt = conv(new Point(nx, ny));
                            Line l = new Line()
                            {
                                StrokeThickness = a.isSelected ? 2 : 1,
                                Stroke = a.isSelected ? Brushes.Magenta : Brushes.Black,
                                StrokeDashArray = new DoubleCollection() { 2, 2 },
                                X1 = apt.X,
                                Y1 = apt.Y,
                                X2 = bpt.X,
                                Y2 = bpt.Y,
                                Tag = a.tag
                            };
                            control.canvas.Children.Add(l);
                        }
                    }
                }
                // Runs at Loaded priority, after the new labels have been measured. Each two-point
                // link's label is found by tag, centered on its segment using ActualWidth and
                // ActualHeight, and made visible. The break stops at the first label with a
                // matching tag.
                control.Dispatcher.BeginInvoke(new Action(()=> {
                    foreach (CadLink a in links)
                    {
                        if (a.il.Length == 2)
                        {
                            Point apt = conv(points[a.il[0]].Point), bpt = conv(points[a.il[1]].Point);
                            foreach (UIElement ue in control.canvas.Children)
                            {
                                if (ue is Label)
                                {
                                    if (((Label)ue).Tag?.Equals(a.tag) == true)
                                    {
                                        var lab = (Label)ue;
                                        Point mp = CadCom.lineCenter(apt, bpt);
                                        Canvas.SetLeft(lab, mp.X - lab.ActualWidth / 2);
                                        Canvas.SetTop(lab, mp.Y - lab.ActualHeight / 2);
                                        lab.Visibility = Visibility.Visible;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            /// <summary>
            /// Snapshot of the editor data made entirely of copies, so later edits to the live
            /// collections do not reach it. Areas are stored as indices into the copied links
            /// rather than as CadArea objects. load rebuilds the area list from the links at those
            /// positions.
            /// </summary>
            private class ShikichiData
            {
                private ShikichiUserControlViewModel.CoordinateCollection points;
                private int[] areas;
                private ShikichiUserControlViewModel.LinkCollection links;

                public ShikichiUserControlViewModel.LinkCollection Links { get { return links; } }

                public ShikichiData()
                { }
                /// <summary>
                /// Copy constructor. Links and area indices are copied only when the source has
                /// links. save always sets both together, so s.areas is set whenever s.links is.
                /// </summary>
                public ShikichiData(ShikichiData s)
                {
                    save(s.points);
                    if (s.links != null)
                    {
                        this.links = new ShikichiUserControlViewModel.LinkCollection();
                        foreach (CadLink cl in s.links)
                        {
                            links.Add(new CadLink(cl));
                        }

                        this.areas = new int[s.areas.Length];
                        for (int i = 0; i < s.areas.Length; i++)
                        {
                            this.areas[i] = s.areas[i];
                        }
                    }
                }
                public ShikichiData(ShikichiUserControlViewModel.CoordinateCollection points)
                {
                    save(points);
                }
                public ShikichiData(ShikichiUserControlViewModel.LinkCollection links, ObservableCollection<CadArea> areas)
                {
                    save(links, areas);
                }

                /// <summary>
                /// A null argument returns early, so whatever points were saved before remain.
                /// </summary>
                public void save(ShikichiUserControlViewModel.CoordinateCollection points)
                {
                    if (points == null)
                    {
                        return;
                    }
                    this.points = new ShikichiUserControlViewModel.CoordinateCollection();
                    foreach (ShikichiUserControlViewModel.Coordinate co in points)
                    {
                        this.points.Add(new ShikichiUserControlViewModel.Coordinate(co));
                    }
                }
                public void save(ShikichiUserControlViewModel.LinkCollection links, ObservableCollection<CadArea> areas)
                {
                    // If either argument is null nothing is stored and earlier links stay. The
                    // areas argument is only checked. The stored indices come from the links that
                    // carry an area: if only links 1 and 3 have one, this stores [1, 3].
                    if( links == null || areas == null)
                    {
                        return;
                    }
                    this.areas = links.Where(x => x.area != null).Select(x => links.IndexOf(x)).ToArray();
                    this.links = new ShikichiUserControlViewModel.LinkCollection();
                    foreach (CadLink cl in links)
                    {
                        this.links.Add(new CadLink(cl));
                    }
                }
                public void save(ShikichiUserControlViewModel.CoordinateCollection points, ShikichiUserControlViewModel.LinkCollection links, ObservableCollection<CadArea> areas)
                {
                    save(points);
                    save(links, areas);
                }
                /// <summary>
                /// Through `ref`, the caller's variable is replaced by a new collection of copied
                /// coordinates. When nothing was saved, the caller's collection is left as it was.
                /// </summary>
                public void load(ref ShikichiUserControlViewModel.CoordinateCollection points)
                {
                    if (this.points != null)
                    {
                        points = new ShikichiUserControlViewModel.CoordinateCollection();
                        foreach (ShikichiUserControlViewModel.Coordinate co in this.points)
                        {
                            points.Add(new ShikichiUserControlViewModel.Coordinate(co));
                        }
                    }
                }
                /// <summary>
                /// `areas` is cleared and refilled in place, so the same ObservableCollection
                /// instance keeps any bindings. `links` gets a fresh collection. Each saved index
                /// picks the area of the copied link at that position, skipping links whose area is
                /// null.
                /// </summary>
                public void load(ref ShikichiUserControlViewModel.LinkCollection links, ref ObservableCollection<CadArea> areas)
                {
                    if (this.links != null)
                    {
                        areas.Clear();
                        links = new ShikichiUserControlViewModel.LinkCollection();
                        foreach (CadLink cl in this.links)
                        {
                            links.Add(new CadLink(cl));
                        }
                        foreach (int i in this.areas)
                        {
                            if (links[i].area != null)
                            {
                                areas.Add(links[i].area);
                            }
                        }
                    }
                }
                /// <summary>
                /// Restores points first, then links and areas. Each part is skipped independently
                /// if it was never saved.
                /// </summary>
                public void load( ref ShikichiUserControlViewModel.CoordinateCollection points, ref ShikichiUserControlViewModel.LinkCollection links, ref ObservableCollection<CadArea> areas)
                {
                           load(ref points);
                    load(ref links, ref areas);
                }
            }               
            

            /// <summary>
            /// Moves points so link lengths match the lengths entered for them, then rebuilds
            /// triangle areas. Returns false, leaving points unchanged, when the iterative fit does
            /// not settle.
            /// </summary>
            public bool modifyMes()
            {
                // Two-point links that have an entered non-zero length.
                var llist = links.Where(x => x.il.Length == 2 && x.length != 0).ToArray();
                // With exactly one such link, the whole figure is scaled uniformly about that
                // link's first endpoint, which stays fixed. For example, a drawn span of 250 with
                // an entered 5000 gives sca 20.
                if (llist.Length == 1)
                {
                    double d = CadCom.dist(points[llist[0].il[0]].Point, points[llist[0].il[1]].Point);
                    double sca = llist[0].length / d;

                    Transform tf = new ScaleTransform(sca, sca, points[llist[0].il[0]].X, points[llist[0].il[0]].Y);
                    List<Point> pl = new List<Point>();
                    // Coordinates are changed in place on the existing Coordinate objects.
                    foreach (ShikichiUserControlViewModel.Coordinate c in points)
                    {
                        Point p = tf.Transform(c.Point);
                        c.X = p.X;
                        c.Y = p.Y;
                    }

                    // When the scale changed by more than 0.001, control.zoom receives M11 divided
                    // by sca at the fixed point's screen position, so M11 0.5 with sca 20 passes
                    // 0.025.
                    if( Math.Abs(sca-1.0)>0.001)
                    {
                        control.zoom(control.tf.Value.M11 / (sca*1), control.tf.Transform( points[llist[0].il[0]].Point));
                    }

                }
                else
                {
                    // With zero or several measured links, the fit runs on a copy so a failed run
                    // leaves `points` untouched.
                    var orgPoints = new ShikichiUserControlViewModel.CoordinateCollection();
                    foreach (ShikichiUserControlViewModel.Coordinate c in points)
                    {
                        orgPoints.Add(new ShikichiUserControlViewModel.Coordinate(c));
                    }
                    bool f = true;
                    int loop = 0;
                    // Each pass sets every two-point link with length above 1 to its length. Its
                    // endpoints are moved symmetrically about its midpoint, keeping its direction.
                    // Moving one link disturbs links sharing its endpoints, so passes repeat until
                    // one changes nothing, up to 1000. For endpoints (0,0) and (10,0) with length
                    // 20, mid is (5,0), v is (1,0) and r is 10, giving (-5,0) and (15,0).
                    for (; f && loop++ < 1000;)
                    {
                        f = false;
                        foreach (var link in links)
                        {
                            if (link.length > 1 && link.il.Length == 2)
                            {
                                double a = CadCom.dist(orgPoints[link.il[0]].Point, orgPoints[link.il[1]].Point);
                                if (Math.Abs(link.length - a) > 0.001)
                                {
                                    var mid = CadCom.lineCenter(orgPoints[link.il[0]].Point, orgPoints[link.il[1]].Point);
                                    double x = orgPoints[link.il[1]].X - orgPoints[link.il[0]].X, y = orgPoints[link.il[1]].Y - orgPoints[link.il[0]].Y;
                                    Vector v = new Vector(x, y);
                                    v.Normalize();
                                    double r = (link.length / 2);

                                    orgPoints[link.il[0]].X = mid.X - (v.X * r);
                                    orgPoints[link.il[0]].Y = mid.Y - (v.Y * r);
                                    orgPoints[link.il[1]].X = mid.X + (v.X * r);
                                    orgPoints[link.il[1]].Y = mid.Y + (v.Y * r);
                                    f = true;
                                }
                            }
                        }
                    }
                    // loop reaches 1000 only when a thousandth pass was started. An error dialog
                    // is shown and false returned without touching `points`.
                    if (loop >= 1000)
                    {
                        MessageBox.Show("有効な値ではありません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The fitted copy becomes the live collection and is handed to the view model
                    // as a new instance.
                    points = orgPoints;
                    vm.Points = points;
                    Console.WriteLine("loop:" + loop);

                }

                // Triangle areas depend on point positions, so each three-point link gets a new
                // area with the same Symbol, written into the slot of its old one. Each such link
                // needs an area that is present in `areas`, otherwise IndexOf gives -1 and the
                // write throws.
                foreach (var link in links)
                {
                    if (link.il.Length == 3)
                    {
                        int n = areas.IndexOf(link.area);
                        link.area = newTriangleArea(link.area.Symbol, link.il[0], link.il[1], link.il[2]);
                        areas[n] = link.area;
                    }
                }
                setEventHandlers();

                return (true);
            }

            /// <summary>
            /// Copies the current points (as plain Points) and links into cadSite as new lists,
            /// then calls modified and redraws. Does nothing when there is no cadSite.
            /// </summary>
            public void updateCadSite()
            {
                if (cadSite == null)
                {
                    return;
                }
                cadSite.points = new List<Point>();
                cadSite.links = new List<CadLink>();
                foreach (ShikichiUserControlViewModel.Coordinate c in points)
                {
                    cadSite.points.Add(new Point(c.X, c.Y));
                }
                foreach (CadLink cl in links)
                {
                    cadSite.links.Add(new CadLink(cl));
                }

                cadSite.modified();
                control.redraw();
            }

            public void update()
            {
                switch (opState)
                {
                    case State.AddPoint:
                        updateLines();
                        break;
                    case State.Select:
                        linkLine.Visibility = Visibility.Hidden;
                        rubberLine.Visibility = Visibility.Hidden;
                        hideMarkers();
                        break;

                    case State.LineEnd:
                        Guide("左クリック：終点入力");
                        // In LineEnd, linkLine is stretched between the two converted line points
                        // and shown.
                        Point p = conv(linePoint[0]), q = conv(linePoint[1]);
                        linkLine.X1 = p.X;
                        linkLine.Y1 = p.Y;
                        linkLine.X2 = q.X;
                        linkLine.Y2 = q.Y;
                        linkLine.Visibility = Visibility.Visible;
                        break;
                }
            }
            /// <summary>
            /// Finds a two-point link between points i and j in either direction, or null. makeLink
            /// relies on this to avoid duplicate edges.
            /// </summary>
            private CadLink linked( int i, int j)
            {
                return(links.Where(x => x.il.Length == 2 &&((x.il[0] == i && x.il[1] == j) || (x.il[0] == j && x.il[1] == i))).FirstOrDefault());
            }

            /// <summary>
            /// Returns the first link whose tag equals `lab`, or null. `lab` must not be null
            /// because Equals is called on it.
            /// </summary>
            public CadLink getLink( string lab)
            {
                CadLink result = null;
                foreach( var l in links)
                {
                    if( lab.Equals(l.tag))
                    {
                        result = l;
                        break;
                    }
                }
                return (result);
            }
            /// <summary>
            /// Advances count until "Label_n" is not used by any link. If Label_0 exists and count
            /// is 0, this returns Label_1 and leaves count at 2.
            /// </summary>
            public string newLabel()
            {
                string name;
                while (getLink((name = "Label_" + count++)) != null)
                    ;
                return (name);
            }
            /// <summary>
            /// Closes the polygon by linking each point to the next and the last to the first,
            /// skipping pairs that are already linked. Three points give (0,1), (1,2) and (2,0).
            /// Two points give only (0,1), because linked finds (1,0) as the same pair.
            /// </summary>
            private void makeLink()
            {
                int num = points.Count;
                if (num < 2)
                {
                    return;
                }
                for (int i = 0; i < num; i++)
                {
                    int j = (i + 1) % num;
                    if (linked(i, j) == null)
                    {
                        CadLink cl = new CadLink(newLabel(), i, j);
                        linksAdd(cl);

                    }
                }
            }

            /// <summary>
            /// Returns the index of the point nearest to p that is strictly closer than tole, or
            /// -1. tole is narrowed to each better distance, so later points must beat the best
            /// found so far.
            /// </summary>
            public int getPointIndex( Point p, double tole)
            {
                int index = -1;
                for (int i = 0; i < points.Count; i++)
                {
                    double d = CadCom.dist(points[i].Point, p);
                    if (d < tole)
                    {
                        tole = d;
                        index = i;
                    }
                }
                return (index);
            }

            /// <summary>
            /// Outside AddPoint the labels are rebuilt and an open text box is hidden, because its
            /// size and position no longer fit the new scale.
            /// </summary>
            public override void scaleChanged()
            {
                if (opState != State.AddPoint)
                {
                    updateLabels();
                    textBox.Visibility = Visibility.Hidden;
                }
                update();
            }

            /// <summary>
            /// Axis-aligned bounds of all points in model units. No points gives Rect.Empty, and a
            /// single point gives a zero-size rect at that point.
            /// </summary>
            public Rect getBound()
            {
                if (points == null || points.Count == 0)
                {
                    return (Rect.Empty);
                }
                double minX, maxX, minY, maxY;

                minX = maxX = points[0].X;
                minY = maxY = points[0].Y;
                for (int i = 1; i < points.Count; i++)
                {
                    minX = Math.Min(minX, points[i].X);
                    maxX = Math.Max(maxX, points[i].X);
                    minY = Math.Min(minY, points[i].Y);
                    maxY = Math.Max(maxY, points[i].Y);
                }
                return (new Rect(minX, minY, maxX - minX, maxY - minY));

            }

            /// <summary>
            /// noMenu suppresses the menu once: when set, it is cleared and null is returned.
            /// Otherwise the "ShikichiMenu" resource is returned.
            /// </summary>
            public ContextMenu contextMenu(object source)
            {
                if (noMenu)
                {
                    noMenu = false;
                    return (null);
                }
                return (control.Resources["ShikichiMenu"] as ContextMenu);
            }

            /// <summary>
            /// Reads and clears the same one-shot noMenu flag, reporting the menu visible only when
            /// it was not set.
            /// </summary>
            public bool isMenuVisible()
            {
                bool b = noMenu;
                noMenu = false;
                return (!b);
            }

            public void menuOpen(ContextMenu cm)
            {
            }
        }

        /// <summary>
        /// Command that adds one prepared element to the figure.
        /// </summary>
        private class InputCadElement : CadCommand
        {
            private CadElement ce;
            public InputCadElement(string message, CadFigure fig, CadElement ce) : base(message, fig)
            {
                this.ce = ce;
            }
            public override void execCommand()
            {
                fig.Add(ce);
            }
        }
        /// <summary>
        /// Command that places a CadBihin and first removes any CadBihin already at almost the same
        /// location on an overlapping draw layer.
        /// </summary>
        private class InputHasiraCommand : CadCommand
        {
            private readonly CadBihin ce;
            public InputHasiraCommand(string message, CadFigure fig, CadBihin ce) : base(message, fig)
            {
                this.ce = ce;
            }

            /// <summary>
            /// Elements are matched only when their draw-layer bitmasks share at least one bit.
            /// Then both must be CadBihin with almostEqu locations.
            /// </summary>
            private bool samePos(CadElement x)
            {
                if ((x.drawLayer & ce.drawLayer) == 0)
                    return false;

                return (x is CadBihin && CadCom.almostEqu(((x as CadBihin).location), ce.location));
            }
            public override void execCommand()
            {
                // ToList collects all matches before any Remove, so the query over fig.items is
                // not enumerated while the figure changes.
                fig.items.Where(x => samePos(x))?.ToList()?.ForEach(x => fig.Remove(x));
                fig.Add(ce);
            }
        }

        /// <summary>
        /// Command that runs an arbitrary stored action as its change.
        /// </summary>
        internal class InputActionCommand : CadCommand
        {
            Action action;
            public InputActionCommand(string message, CadFigure fig, Action action) : base(message, fig)
            {
                this.action = action;
            }

            public override void execCommand()
            {
                action();
            }
        }
        /// <summary>
        /// Deletes a list of elements. The first constructor keeps the figure's SelectItems list
        /// object itself as the list to delete.
        /// </summary>
        internal class DeleteCadElement : CadCommand
        {
            private List<CadElement> delList;
            public DeleteCadElement(string message, CadFigure fig) : base(message, fig)
            {
                this.delList = fig.SelectItems;
            }

            public DeleteCadElement(string message, CadFigure fig, List<CadElement> list) : base(message, fig)
            {
                this.delList = list;
            }
            /// <summary>
            /// Each drawable element is told removing(fig) before it is removed from the figure.
            /// Afterwards the selection is cleared.
            /// </summary>
            public override void execCommand()
            {
                CadFigure.allDrawableItems(delList, (ce) =>
                {
                    ce.removing(fig);
                    fig.Remove(ce);
                });
                fig.deselect();
            }
        }
        internal class GroupingCommand : CadCommand
        {
            public GroupingCommand(string message, CadFigure fig) : base(message, fig)
            {
            }

            /// <summary>
            /// A selection that is exactly one CadGroup is left as is.
            /// </summary>
            public override void execCommand()
            {
                List<CadElement> elist = fig.SelectItems;
                if (elist.Count == 1 && elist[0] is CadGroup)
                {
                    return;
                }
                CadGroup cg = new CadGroup();

                cg.drawLayer = CadFigure.Layer.none;
                cg.Items = new List<CadElement>();
                // Sorting by position in fig.items keeps the members' drawing order inside the
                // group.
                elist.Sort((a, b) => fig.items.IndexOf(a) - fig.items.IndexOf(b));
                foreach (CadElement ce in elist)
                {
                    // The group's layer is the OR of all member layers, so layers 0b01 and 0b10
                    // give 0b11. It is also used as the group's selectable layer.
                    cg.drawLayer |= ce.drawLayer;
                    cg.Items.Add(ce);
                    fig.Remove(ce);
                }
                cg.selectLayer = cg.drawLayer;
                fig.Add(cg);
                // elist is the SelectItems list itself, so clearing it empties the selection
                // before the new group is selected.
                elist.Clear();
                fig.setSelect(cg);
            }
        }
        internal class UngroupingCommand : CadCommand
        {
            public UngroupingCommand(string message, CadFigure fig) : base(message, fig)
            {
            }

            /// <summary>
            /// Puts each selected group's members back into the figure deselected and removes the
            /// group. Groups that are also ICadQuark are kept whole.
            /// </summary>
            public override void execCommand()
            {
                foreach (CadElement ce in fig.SelectItems)
                {
                    if (ce is CadGroup && !(ce is ICadQuark))
                    {
                        foreach (CadElement ce2 in (ce as CadGroup).Items)
                        {
                            ce2.isSelected = false;
                            fig.Add(ce2);
                        }
                        fig.Remove(ce);
                    }
                }
                fig.deselect();
            }
        }

        private class CopyTransformCommand : CadCommand
        {
            Matrix mt;
            public CopyTransformCommand(string message, CadFigure fig, Matrix mt) : base(message, fig)
            {
                this.mt = mt;
            }
            /// <summary>
            /// Clones the selection in figure order and adds the clones. It then applies mt to
            /// every drawable clone and makes the clones the selection, leaving the originals in
            /// place.
            /// </summary>
            public override void execCommand()
            {
                List<CadElement> celist = new List<CadElement>();
                fig.SelectItems.Sort((a, b) => fig.items.IndexOf(a) - fig.items.IndexOf(b));
                fig.SelectItems.ForEach((ce) =>
                {
                    var newCe = ce.clone();
                    celist.Add(newCe);
                    fig.Add(newCe);
                });


                CadFigure.allDrawableItems(celist, (ce) =>
                {
                    ce.transform(mt);
                    ce.isSelected = true;
                });
                fig.SelectItems = celist;
            }
        }
        /// <summary>
        /// Mirrors the target elements horizontally across the vertical center line of their bound.
        /// </summary>
        internal class ReverseCommand : CadTransformCommand
        {
            Matrix mt;
            public ReverseCommand(string message, CadFigure fig) : base(message, fig)
            {
                var bound = fig.getBound4Rev(fig.SelectItems);
                // The matrix maps x to Left + Right - x with y unchanged, so for a bound from 2 to
                // 10, x 2 goes to 10 and 10 goes to 2.
                mt = new Matrix(-1, 0, 0, 1, bound.Left + bound.Right, 0);
            }

            public override void execCommand()
            {
                CadFigure.allDrawableItems(targets, (ce) =>
                {
                    ce.transform(mt);
                });
            }
            /// <summary>
            /// A mirror is its own inverse, so Invert leaves mt the same. Applying it again
            /// restores the previous state for undo and reapplies it for redo.
            /// </summary>
            public override void redo()
            {
                mt.Invert();
                execCommand();
            }

            public override void undo()
            {
                mt.Invert();
                execCommand();
            }
        }

        internal class RotateCommand : CadTransformCommand
        {
            double kakudo;
            Point cp;

            public RotateCommand(string message, CadFigure fig) : base(message, fig)
            {
            }
            public RotateCommand(string message, CadFigure fig, double kakudo, Point cp) : base(message, fig)
            {
                this.kakudo = kakudo;
                this.cp = cp;
            }

            /// <summary>
            /// Sets up the old/new geometry snapshots, takes targets from the current selection
            /// when none were given, and records their geometry before rotating.
            /// </summary>
            public void begin()
            {

                oldList = new Dictionary<Guid, dynamic>();
                newList = new Dictionary<Guid, dynamic>();
                if (targets == null)
                {
                    targets = new List<CadElement>(fig.SelectItems);
                }

                saveGeometry(targets, oldList);
            }

            /// <summary>
            /// Rotates the selection by kakudo degrees about cp: translate cp to the origin,
            /// rotate, then translate back.
            /// </summary>
            public override void execCommand()
            {
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(new TranslateTransform(-cp.X, -cp.Y));
                tg.Children.Add(new RotateTransform(kakudo));
                tg.Children.Add(new TranslateTransform(cp.X, cp.Y));
                Matrix mt = tg.Value;
                CadFigure.allDrawableItems(fig.SelectItems, (ce) =>
                 {
                     ce.transform(mt);
                 });
                // Text elements and ICadText members of groups get the same angle in radians, so
                // 90 degrees becomes π/2. CadRoom elements keep their text angle.
                foreach (CadElement ce in fig.SelectItems.Where(x => x is CadGroup || x is CadText))
                {
                    if (ce is CadRoom)
                    {

                    }
                    else if (ce is ICadText)
                    {
                        ((ce as ICadText).getName()).Angle = (kakudo / 180.0) * Math.PI;
                    }
                    else if (ce is CadGroup)
                    {
                        foreach (CadElement celem in ((ce as CadGroup).Items))
                        {
                            if (!(celem is CadRoom) && celem is ICadText)
                            {
                                ((celem as ICadText).getName()).Angle = (kakudo / 180.0) * Math.PI;
                            }
                        }
                    }
                }
            }
        }
        internal class ParallelDisplacementCommand : CadTransformCommand
        {
            double step;
            Key direction;
            public ParallelDisplacementCommand(string message, CadFigure fig, Key direction, double step) : base(message, fig)
            {
                this.step = step;
                this.direction = direction;
            }

            /// <summary>
            /// Moves the selection by step in the arrow key's direction. Up and Down use negative
            /// and positive y. Any other key leaves the TransformGroup empty, so elements get an
            /// identity matrix.
            /// </summary>
            public override void execCommand()
            {
                TransformGroup tg = new TransformGroup();

                switch (direction)
                {
                    case Key.Left:
                        tg.Children.Add(new TranslateTransform(-step, 0));
                        break;
                    case Key.Right:
                        tg.Children.Add(new TranslateTransform(step, 0));
                        break;
                    case Key.Up:
                        tg.Children.Add(new TranslateTransform(0, -step));
                        break;
                    case Key.Down:
                        tg.Children.Add(new TranslateTransform(0, step));
                        break;
                }
                Matrix mt = tg.Value;
                CadFigure.allDrawableItems(fig.SelectItems, (ce) =>
                {
                    ce.transform(mt);
                });
            }
        }

        internal class RoomCombineCommand : CadCommand
        {
            CadView control;
            CadRoom room;
            bool deleteTategu;
            public RoomCombineCommand(string message, CadFigure fig, CadView control, CadRoom room, bool deleteTategu) : base(message, fig)
            {
                this.control = control;
                this.room = room;
                this.deleteTategu = deleteTategu;
            }
            /// <summary>
            /// Delegates the merge of the room to CadView.combineRoom, passing whether to delete
            /// the tategu.
            /// </summary>
            public override void execCommand()
            {
                control.combineRoom(room, deleteTategu);
            }
        }
        private class RoomDividCommand : CadCommandCancelable
        {
            CadView control;
            CadRoom room;
            List<Point> pos;

            public RoomDividCommand(string message, CadFigure fig, CadView control, CadRoom room, List<Point> pos) : base(message, fig)
            {
                this.control = control;
                this.room = room;
                this.pos = pos;
            }
            /// <summary>
            /// Cancelable command: the original room is removed only when divideRoom succeeds, and
            /// the return value tells the caller whether the command took effect.
            /// </summary>
            public override bool execCommand()
            {
                if (control.divideRoom(room, pos))
                {
                    control.Cad.Figure.Remove(room);
                    return (true);
                }
                return (false);
            }
        }
        /// <summary>
        /// Geometry edit recorded as before and after snapshots of its targets. Use begin, make the
        /// change, optionally add more elements, then done. Alternatively, invoke runs a stored
        /// action between the two snapshots.
        /// </summary>
        internal class ModifyCadGeometryCommand : CadTransformCommand
        {
            private Action execAction;
            public ModifyCadGeometryCommand(string message, CadFigure fig) : base(message, fig)
            {
            }

            public ModifyCadGeometryCommand(string message, CadFigure fig, Action action, CadElement target) : base(message, fig)
            {
                this.execAction = action;
                this.targets = new List<CadElement>();
                targets.Add(target);
            }
            public ModifyCadGeometryCommand(string message, CadFigure fig, Action action, List<CadElement> list) : base(message, fig)
            {
                this.execAction = action;
                this.targets = new List<CadElement>(list);
            }

            public void begin()
            {
                oldList = new Dictionary<Guid, dynamic>();
                newList = new Dictionary<Guid, dynamic>();
                if (targets == null)
                {
                    targets = new List<CadElement>(fig.SelectItems);
                }

                saveGeometry(targets, oldList);
            }
            /// <summary>
            /// Snapshots the extra elements' current geometry into oldList and appends the ones
            /// moreSaveGeometry returns to targets, so done records their new geometry too.
            /// </summary>
            public void add(List<CadElement> list)
            {
                var plusTargets = moreSaveGeometry(list, oldList);

                targets.AddRange(plusTargets);
            }

            /// <summary>
            /// Takes the after snapshot and pushes the command only when isModified reports a
            /// difference, so an edit that changed nothing leaves no undo step.
            /// </summary>
            public void done()
            {
                newList = new Dictionary<Guid, dynamic>();
                saveGeometry(targets, newList);
                if (isModified())
                {
                    fig.pushCommand(this);
                }
            }

            /// <summary>
            /// Takes both snapshots around execAction and always pushes the command, whether or not
            /// anything changed.
            /// </summary>
            public override void invoke()
            {
                oldList = new Dictionary<Guid, dynamic>();
                newList = new Dictionary<Guid, dynamic>();
                saveGeometry(targets, oldList);
                execAction();
                saveGeometry(targets, newList);
                fig.pushCommand(this);
            }
            /// <summary>
            /// Does nothing: the edit happens in execAction or in the caller between begin and
            /// done.
            /// </summary>
            public override void execCommand()
            {
            }
        }

        private class ModifyPointCommand : CadTransformCommand
        {
            private CadElement ce;
            private int index;
            public ModifyPointCommand(string message, CadFigure fig, CadElement ce, int index) : base(message, fig)
            {
                this.ce = ce;
                this.index = index;
            }
            /// <summary>
            /// Toggles the vertex at `index` between a plain point and an arc at the same position.
            /// </summary>
            public override void execCommand()
            {
                var cg = (ce as ICadGeometry).getCadGeometry();
                var cp = cg.Points[index];
                if (cp is GeomPoint)
                {
                    GeomArc ga = new GeomArc();
                    ga.Point = cp.Point;
                    ga.isStroked = true;
                    // The arc's radius is half the distance to the next vertex, wrapping to the
                    // first after the last, with h set to -r. Vertices (0,0) and (10,0) give r 5
                    // and h -5.
                    ga.r = CadCom.dist(cp.Point, cg.Points[(index + 1) % cg.Points.Count].Point) / 2;
                    ga.h = -ga.r;
                    ga.isStroked = true;
                    cg.Points[index] = ga;
                }
                else
                {
                    // Any vertex that is not a GeomPoint becomes a stroked GeomPoint at the same
                    // position.
                    GeomPoint gp = new GeomPoint();
                    gp.Point = cp.Point;
                    gp.isStroked = true;
                    cg.Points[index] = gp;
                }
            }
        }
    }
}

/*
 * Lets the user enter a site figure on the CAD canvas: points are clicked in, then edges are drawn
 * between two points, or from a point to the foot of its perpendicular on an edge of an existing
 * triangle, which also creates a triangle area with base and height. PointsChanged, linksChanged,
 * ChangeLineValue and storeData wrap each edit in a ShikichiCommand whose doInvoke, doRedo and
 * doUndo lambdas replay or reverse it, using ShikichiData snapshots of links and areas (and
 * points, for length edits). The mouse and key handlers move the operation through the AddPoint,
 * Select and LineEnd states with nextState. In those states mouseMove picks the target and colours
 * the preview line, leftButtonDown commits the edge, and rightButtonDown finishes or cancels.
 * After a snapshot is loaded back, vm must be given the reloaded collections and setEventHandlers
 * called again, before updateCadSite redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static System.Net.Mime.MediaTypeNames;
using IxbeZo.ViewModels;
using CsvHelper;
using NLog;
using System.Runtime.CompilerServices;
using IxbeZo.Properties;
using System.Resources;
using Microsoft.Web.WebView2.Wpf;
using System.Collections.Specialized;
using System.Net.Http;
using System.Data;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Documents;
using CadGraph;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Tab;
using System.Security.Cryptography;
using System.Windows.Media.Media3D;
using AutoMapper;
using System.Runtime.Remoting.Channels;
using System.Linq.Expressions;
using Tulpep.NotificationWindow;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Shell;
using System.Windows.Documents.Serialization;
using System.Windows.Controls.Primitives;
using System.Printing;
using System.Drawing.Printing;
using System.Printing.Interop;
using System.Security.Policy;
using System.Security.Principal;
using WaterTrans.TypeLoader;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// CadView.xaml の相互作用ロジック
	/// </summary>
	public partial class CadView : UserControl
	{
        /// <summary>
		/// 式記入
		/// </summary>
		public partial class ShikichiOp : BasePolygonOp2, IViewBound, IContextMenu
        {
            /// <summary>
            /// Turns an add or remove on the points collection into an undoable command. For an
            /// add, the change has already happened, so doInvoke does nothing and only redo and
            /// undo act. For a remove, the links and areas that depend on point indices are
            /// adjusted first, and doInvoke then drops the links that used the removed point.
            /// </summary>
            public void PointsChanged(object s, NotifyCollectionChangedEventArgs e)
            {
                // state follows the point count; rightButtonDown reads it (state > 2) to require
                // at least three points before the outline can be finished.
                state = points.Count;
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // NewStartingIndex is where the added items begin; appending one point to a
                    // list of four gives 4, and redo reinserts from there.
                    int startIndex = e.NewStartingIndex;
                    List<ShikichiUserControlViewModel.Coordinate> pp = new List<ShikichiUserControlViewModel.Coordinate>();
                    foreach (var c in e.NewItems)
                    {
                        ((ShikichiUserControlViewModel.Coordinate)c).PropertyChanged += PointValueChanged;
                        // A new Coordinate is built from each added item and given the same
                        // value-change handler, so redo inserts these objects rather than the ones
                        // in the event.
                        var c2 = new ShikichiUserControlViewModel.Coordinate((ShikichiUserControlViewModel.Coordinate)c);
                        c2.PropertyChanged += PointValueChanged;
                        pp.Add(c2);
                    }
                    (new ShikichiCommand("点の追加", control.Cad.Figure, this)
                    {
                        doInvoke = () =>
                        {
                        },
                        doRedo = () =>
                        {
                            // Inserting at startIndex, startIndex+1, … puts the points back in
                            // their original order.
                            for (int i = 0; i < pp.Count; i++)
                            {
                                points.Insert(startIndex + i, pp[i]);
                            }
                            updateCadSite();
                        },
                        doUndo = () =>
                        {
                            // RemoveAt uses the same startIndex each time because every removal
                            // shifts the later items down; two points added at 4 are undone by
                            // RemoveAt(4) twice.
                            for (int i = 0; i < pp.Count; i++)
                            {
                                points.RemoveAt(startIndex);
                            }
                            updateCadSite();
                        },
                    }).invoke();
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    // oldData is saved before the link indices are shifted below, while newData is
                    // filled in doInvoke after the affected links are dropped; undo and redo
                    // reload these two snapshots.
                    ShikichiData oldData = new ShikichiData();
                    ShikichiData newData = new ShikichiData();
                    oldData.save(links, areas);
                    List<ShikichiUserControlViewModel.Coordinate> pp = new List<ShikichiUserControlViewModel.Coordinate>();

                    // Each removed coordinate is rebuilt and hooked to PointValueChanged, so undo
                    // can reinsert points that respond to value edits.
                    foreach (ShikichiUserControlViewModel.Coordinate p in e.OldItems)
                    {
                        var np = new ShikichiUserControlViewModel.Coordinate(p);
                        np.PropertyChanged += PointValueChanged;
                        pp.Add(np);
                    }
                    int startIndex = e.OldStartingIndex;

                    // Each link index above the removed position is reduced by the number of
                    // removed items, and a link that references the removed position is queued for
                    // deletion. Example: after point 2 is removed, link (1,3) becomes (1,2) and
                    // link (2,4) is queued.
                    List<CadLink> linkDels = new List<CadLink>();
                    foreach (CadLink link in links)
                    {
                        int hit = 0;
                        for (int i = 0; i < link.il.Length; i++)
                        {
                            if (link.il[i] == e.OldStartingIndex)
                            {
                                hit++;
                            }
                            else if (link.il[i] > e.OldStartingIndex)
                            {
                                link.il[i] -= e.OldItems.Count;
                            }
                        }
                        if (hit != 0) linkDels.Add(link);
                    }

                    // The areas of the queued links are taken out now; the links themselves are
                    // removed later in doInvoke.
                    if (areas != null && areas.Count > 0)
                    {
                        foreach (var d in linkDels)
                        {
                            if (d.area != null)
                            {
                                areas.Remove(d.area);
                            }
                        }
                    }

                    (new ShikichiCommand("点の削除", control.cad.Figure, this)
                    {
                        doInvoke = () =>
                        {
                            // Removing the queued links here keeps the point deletion and the edge
                            // deletion inside one command.
                            foreach (var d in linkDels)
                            {
                                links.Remove(d);
                            }
                            newData.save(links, areas);
                            updateCadSite();
                        },
                        doRedo = () =>
                        {
                            // Redo removes the same points again from startIndex and then loads
                            // the post-deletion snapshot. The loaded collections are handed to vm,
                            // and the handlers are attached to them again.
                            for (int i = 0; i < pp.Count; i++)
                            {
                                points.RemoveAt(startIndex);
                            }
                            newData.load(ref links, ref areas);
                            vm.Links = links;
                            vm.Areas = areas;
                            setEventHandlers();
                            updateCadSite();
                        },
                        doUndo = () =>
                        {
                            // Undo reinserts the saved point copies in order and restores the
                            // links and areas saved before the indices were shifted.
                            for (int i = 0; i < pp.Count; i++)
                            {
                                points.Insert(startIndex + i, pp[i]);
                            }
                            oldData.load(ref links, ref areas);
                            vm.Links = links;
                            vm.Areas = areas;
                            setEventHandlers();
                            updateCadSite();
                        },
                    }).invoke();
                }
            }
            /// <summary>
            /// Turns an add or remove on the links collection into an undoable command. Each area
            /// is kept in step with its link: an area is added when its link is inserted and
            /// removed when its link goes.
            /// </summary>
            public void linksChanged(object s, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    int startIndex = e.NewStartingIndex;
                    List<CadLink> newItems = new List<CadLink>();
                    // The CadLink copies are what redo and undo insert and remove; doInvoke is
                    // empty because the links, and any area added by linksAdd, are already in
                    // place.
                    foreach (CadLink i in e.NewItems) newItems.Add(new CadLink(i));

                    (new ShikichiCommand("辺の追加", control.cad.Figure, this)
                    {
                        doInvoke = () =>
                        {
                        },
                        doRedo = () =>
                        {
                            // Redo inserts the copies from startIndex onward and re-adds any
                            // triangle area they carry.
                            for (int i = 0; i < newItems.Count; i++)
                            {
                                links.Insert(startIndex + i, newItems[i]);
                                if (newItems[i].area != null)
                                {
                                    areas.Add(newItems[i].area);
                                }
                            }
                        },
                        doUndo = () =>
                        {
                            // Undo removes the area of each copy and then the link at startIndex;
                            // the repeated index works because each removal shifts the later links
                            // down.
                            for (int i = 0; i < newItems.Count; i++)
                            {
                                if (newItems[i].area != null)
                                {
                                    areas.Remove(newItems[i].area);
                                }
                                links.RemoveAt(startIndex);
                            }
                        },
                    }).invoke();
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    List<CadLink> oldItems = new List<CadLink>();
                    foreach (CadLink i in e.OldItems) oldItems.Add(new CadLink(i));
                    int startIndex = e.OldStartingIndex;

                    // The areas of the removed links are dropped right away, so the area list no
                    // longer includes them even before the command runs.
                    if (areas != null && areas.Count > 0)
                    {
                        foreach (CadLink i in e.OldItems)
                        {
                            if (i.area != null)
                            {
                                areas.Remove(i.area);
                            }
                        }
                    }

                    (new ShikichiCommand("辺の削除", control.cad.Figure, this)
                    {
                        doInvoke = () =>
                        {
                            updateCadSite();
                        },
                        doRedo = () =>
                        {
                            // Redo reads each link at startIndex before removing it, so that the
                            // link's area can be taken out of areas as well.
                            for (int i = 0; i < oldItems.Count; i++)
                            {
                                var link = links[startIndex];
                                if (link.area != null)
                                {
                                    areas.Remove(link.area);
                                }
                                links.RemoveAt(startIndex);
                            }
                            vm.Links = links;
                            setEventHandlers();
                            updateCadSite();
                        },
                        doUndo = () =>
                        {
                            for (int i = 0; i < oldItems.Count; i++)
                            {
                                links.Insert(startIndex + i, oldItems[i]);
                            }
                            // Undo rebuilds areas from scratch out of the links' areas, so after
                            // the old links are reinserted the area list follows link order.
                            areas.Clear();
                            foreach (var c in links)
                            {
                                if (c.area != null)
                                {
                                    areas.Add(c.area);
                                }
                            }
                            vm.Links = links;
                            vm.Areas = areas;
                            setEventHandlers();
                            updateCadSite();
                        },
                    }).invoke();
                }
            }
            /// <summary>
            /// Builds the area of the triangle with apex point i0 and base i1–i2. The height is the
            /// distance from the apex to the foot of its perpendicular on the line through the
            /// base, and it stays 0 if CadCom.getOnLinePoint reports no foot. Example: base
            /// (0,0)–(4,0) and apex (1,3) give a foot at (1,0), a height of 3 and a base of 4.
            /// </summary>
            private CadArea newTriangleArea(string sym, int i0, int i1, int i2)
            {
                var p0 = points[i0].Point;
                var p1 = points[i1].Point;
                var p2 = points[i2].Point;
                CadCom.getLineParams(p1, p2, out double A, out double B, out double C);
                double x = p0.X, y = p0.Y;
                double h = 0;
                if (CadCom.getOnLinePoint(A, B, C, ref x, ref y))
                {
                    h = CadCom.norm(CadCom.dist(p0, new Point(x, y)));
                }
                return new CadArea() { Symbol = sym, HeightLen = h, BaseLen = CadCom.norm(CadCom.dist(p1, p2)) };
            }
            /// <summary>
            /// Only a three-index link, meaning a point joined to the two ends of an edge, gets a
            /// triangle area. Its Symbol is the next number: with two areas present, the new one is
            /// "3".
            /// </summary>
            private void linksAdd(CadLink cl)
            {
                if (cl.il.Length == 3)
                {
                    cl.area = newTriangleArea((areas.Count + 1).ToString(), cl.il[0], cl.il[1], cl.il[2]);
                    areas.Add(cl.area);
                }
                // ChangeLineValue is attached before the link joins the collection, so later
                // length edits on it are recorded as commands.
                cl.PropertyChanged += ChangeLineValue;
                links.Add(cl);
            }
            /// <summary>
            /// Redraws the point markers. Ellipses tagged "pointMark" are removed, then each point
            /// gets a centred 8×8 circle, drawn in BlueViolet if it is in selectedPoints and in a
            /// black outline otherwise. The markers are disabled so they do not take mouse input.
            /// </summary>
            private void updatePointMarks()
            {
                // The matching elements are gathered first and removed in a second loop, because
                // changing canvas.Children while enumerating it with foreach throws.
                List<UIElement> uiDels = new List<UIElement>();
                foreach (var ui in control.canvas.Children)
                {
                    if (ui is Ellipse)
                    {
                        if (((Ellipse)ui).Tag?.Equals("pointMark") == true)
                        {
                            uiDels.Add((UIElement)ui);
                        }
                    }
                }

                foreach (var ui in uiDels)
                {
                    control.canvas.Children.Remove(ui);
                }

                foreach (var p in points)
                {
                    bool selected = selectedPoints.Contains(p);
                    var rPoint = new System.Windows.Shapes.Ellipse()
                    {
                        StrokeThickness = 1,
                        Stroke = (selected) ? Brushes.BlueViolet : Brushes.Black,
                        Fill = (selected) ? Brushes.BlueViolet : null,
                        Width = 8,
                        Height = 8,
                        Tag = "pointMark",
                        IsEnabled = false
                    };

                    // conv maps model coordinates to canvas coordinates; subtracting half the
                    // width and height centres the circle on the point.
                    Point pt = conv(p.Point);
                    control.canvas.Children.Add(rPoint);
                    Canvas.SetLeft(rPoint, pt.X - rPoint.Width / 2);
                    Canvas.SetTop(rPoint, pt.Y - rPoint.Height / 2);
                    rPoint.Visibility = Visibility.Visible;
                }
            }
            /// <summary>
            /// キーを押した時
            /// </summary>
            public void keyDown(object sender, KeyEventArgs e)
            {
                // Enter writes the text box contents to lastLabel and applies them to the link
                // whose tag is in lastLabel.Tag; Escape just returns to Select.
                Key k = e.Key;
                switch (k)
                {
                    case Key.Enter:
                        // Blank or whitespace-only input is shown as "****", which later fails the
                        // number parse and sets the link length to 0.
                        if (textBox.Text.Trim().Length == 0)
                        {
                            lastLabel.Content = "****";
                        }
                        else
                        {
                            lastLabel.Content = textBox.Text;
                        }
                        var link = getLink((string)(lastLabel.Tag));
                        if (link != null)
                        {
                            string s = lastLabel.Content.ToString();
                            // An entry of "0" sets the length back to the measured distance
                            // between the link's first two points.
                            if ("0".Equals(s))
                            {
                                link.length = CadCom.dist(points[link.il[0]].Point, points[link.il[1]].Point);
                                break;
                            }
                            // A parsed number is applied only if it differs from the current
                            // length by more than 0.0001. With a length of 5.0, entering 5.00005
                            // leaves the link unchanged. Text that does not parse sets the length
                            // to 0.
                            if (double.TryParse(s, out double d))
                            {
                                if (Math.Abs(link.length - d) > 0.0001)
                                {
                                    link.length = d;
                                    break;
                                }
                            }
                            else
                            {
                                link.length = 0;
                            }


                        }
                        nextState(State.Select);
                        break;

                    case Key.Escape:
                        nextState(State.Select);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Records a length edit as a command. When the event fires, the link already holds the
            /// new length, so the old snapshot's copy of that link is given CadLink.oldLength to
            /// let undo restore the value before the edit. If modifyMes returns false, the length
            /// is set to 0 and no command is recorded.
            /// </summary>
            private void ChangeLineValue(object s, PropertyChangedEventArgs e)
            {
                double oldLength = ((CadLink)s).oldLength;
                int index = links.IndexOf((CadLink)s);
                ShikichiData oldData = new ShikichiData();
                ShikichiData newData = new ShikichiData();
                oldData.save(points, links, areas);
                oldData.Links[index].length = oldLength;
                if (!modifyMes())
                {
                    links[index].length = 0;
                    return;
                }
                (new ShikichiCommand("辺長を変更", control.Cad.Figure, this)
                {
                    doInvoke = () =>
                    {
                        newData.save(points, links, areas);
                        updateCadSite();
                    },
                    doRedo = () =>
                    {
                        newData.load(ref points, ref links, ref areas);
                        vm.Points = points;
                        vm.Links = links;
                        vm.Areas = areas;
                        setEventHandlers();
                        updateCadSite();
                    },
                    doUndo = () =>
                    {
                        oldData.load(ref points, ref links, ref areas);
                        vm.Points = points;
                        vm.Links = links;
                        vm.Areas = areas;
                        setEventHandlers();
                        updateCadSite();
                    },
                }).invoke();
            }
            /// <summary>
            /// Removing each handler before adding it means repeated calls leave exactly one
            /// subscription. It must run after any snapshot load, because vm.Points and vm.Links
            /// may then be different collections.
            /// </summary>
            private void setEventHandlers()
            {
                vm.Points.CollectionChanged -= PointsChanged;
                vm.Points.CollectionChanged += PointsChanged;
                vm.Links.CollectionChanged -= linksChanged;
                vm.Links.CollectionChanged += linksChanged;
                foreach (CadLink link in vm.Links)
                {
                    link.PropertyChanged -= ChangeLineValue;
                    link.PropertyChanged += ChangeLineValue;
                }
            }
            /// <summary>
            /// In AddPoint, a coordinate value edit refreshes the point count and the rubber lines;
            /// in Select, it refreshes the labels. In other states it does nothing.
            /// </summary>
            private void CoordinateValueChanged()
            {
                switch (opState)
                {
                    case State.AddPoint:
                        state = points.Count;
                        updateLines();
                        break;
                    case State.Select:
                        updateLabels();
                        break;
                }
            }

            /// <summary>
            /// 新規座標を作る
            /// </summary>
            protected override ShikichiUserControlViewModel.Coordinate newCoordinate(double x, double y, int i)
            {
                return new ShikichiUserControlViewModel.Coordinate(x, y, i);
            }

            /// <summary>
            /// Returns the first CadBuildingSite item in the figure found through
            /// control.Cad.getFigure by name, or null if that figure has no such item.
            /// </summary>
            private CadBuildingSite getSite()
            {
                return (CadBuildingSite)control.Cad.figures[control.Cad.getFigure("敷地")].items.Where(x => (x is CadBuildingSite)).FirstOrDefault();
            }
            /// <summary>
            /// Entering Select hides the text box and clears the hovered point. Entering LineEnd
            /// clears the second point, shows the guide text, and places the preview linkLine
            /// between linePoint[0] and linePoint[1] in canvas coordinates.
            /// </summary>
            private void nextState(State st)
            {
                this.opState = st;
                switch (opState)
                {
                    case State.AddPoint:
                        break;
                    case State.Select:
                        textBox.Visibility = Visibility.Hidden;
                        pointInedx = -1;
                        break;
                    case State.InputNumber:
                        break;
                    case State.LineEnd:
                        pointInedx2 = -1;
                        Guide("左クリック：終点入力");
                        var pp1 = conv(linePoint[0]);
                        var pp2 = conv(linePoint[1]);
                        linkLine.X1 = pp1.X;
                        linkLine.Y1 = pp1.Y;
                        linkLine.X2 = pp2.X;
                        linkLine.Y2 = pp2.Y;

                        linkLine.Visibility = Visibility.Visible;
                        break;
                }
            }
            /// <summary>
            /// 左ボタン
            /// </summary>
            public override void leftButtonDown()
            {
                // In Select, a click on a hovered point starts an edge with both ends at that
                // point, but clicks are ignored while the text box is open. In LineEnd, the click
                // commits the edge that mouseMove validated, provided both indices are set and
                // differ.
                switch (opState)
                {
                    case State.AddPoint:
                        base.leftButtonDown();
                        break;
                    case State.Select:
                        if (textBox.Visibility == Visibility.Visible)
                        {
                            break;
                        }
                        else if (pointInedx != -1)
                        {
                            linePoint[0] = linePoint[1] = points[pointInedx].Point;
                            nextState(State.LineEnd);
                        }
                        break;
                    case State.LineEnd:
                        if (pointInedx != -1 && pointInedx2 != -1 && pointInedx != pointInedx2)
                        {
                            var pp1 = conv(linePoint[0]);
                            var pp2 = conv(linePoint[1]);

                            Line line = new Line()
                            {
                                Stroke = System.Windows.Media.Brushes.Black,
                                StrokeDashArray = new DoubleCollection() { 2, 2 },
                                StrokeThickness = 3,
                                X1 = pp1.X,
                                Y1 = pp1.Y,
                                X2 = pp2.X,
                                Y2 = pp2.Y
                            };


                            CadLink link;
                            // -2 is the value mouseMove sets when the edge targets the
                            // perpendicular foot on targetLink. The result is a three-index link
                            // (point, edge start, edge end), skipped if the same triple already
                            // exists.
                            if (pointInedx2 == -2)
                            {
                                if (isExitAlready(pointInedx, targetLink.il[0], targetLink.il[1]))
                                {
                                    nextState(State.Select);
                                    break;
                                }
                                link = new CadLink(newLabel(), pointInedx, targetLink.il[0], targetLink.il[1]);
                            }
                            else
                            {
                                int i0 = pointInedx, i1 = pointInedx2;
                                // An edge between two points takes the tag of an existing link
                                // between them if there is one, otherwise a fresh label.
                                link = new CadLink(linked(i0, i1)?.tag ?? newLabel(), i0, i1);
                            }
                            linksAdd(link);
                            updateCadSite();
                            nextState(State.Select);
                        }
                        break;
                }
                // Every click ends with update(), so the display matches the new state whichever
                // branch ran.
                update();
            }
            /// <summary>
            /// Matches a three-index link only with the indices in the same order, so (0,1,2) does
            /// not match (0,2,1).
            /// </summary>
            private bool isExitAlready(int i0, int i1, int i2)
            {
                foreach (CadLink link in links)
                {
                    if (link.il.Length == 3)
                    {
                        if (link.il[0] == i0 && link.il[1] == i1 && link.il[2] == i2) return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns the first link whose segment crosses the segment s–e, or null. A crossing
            /// within distance 1 of the link's own endpoints is ignored, so edges that merely share
            /// a point do not count. The crossing must lie within both spans.
            /// </summary>
            private CadLink crossLink(Point s, Point e)
            {
                foreach (CadLink link in links)
                {
                    if (link.il.Length < 2) continue;
                    Point p = new Point();
                    if (CadCom.crossPoint(s, e, points[link.il[0]].Point, points[link.il[1]].Point, ref p))
                    {
                        if (CadCom.dist(points[link.il[0]].Point, p) < 1) continue;
                        if (CadCom.dist(points[link.il[1]].Point, p) < 1) continue;
                        if (CadCom.isOnlineSpan(p, s, e) && CadCom.isOnlineSpan(p, points[link.il[0]].Point, points[link.il[1]].Point))
                        {
                            return link;
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// 右ボタン
            /// </summary>
            public override void rightButtonDown()
            {
                // In AddPoint with more than two points, a right click closes the outline without
                // a context menu: if no links exist yet, storeData builds them, and the state
                // changes only if it succeeds. With fewer points, the base class handles the
                // click. In LineEnd, a right click cancels the edge being drawn.
                switch (opState)
                {
                    case State.AddPoint:
                        if (state > 2)
                        {
                            noMenu = true;
                            if (links.Count == 0)
                            {
                                if (storeData())
                                {
                                    nextState(State.Select);
                                    control.redraw();
                                }
                                return;
                            }
                            nextState(State.Select);
                            control.redraw();
                        }
                        else
                        {
                            base.rightButtonDown();
                        }
                        break;
                    case State.Select:
                        if (textBox.Visibility == Visibility.Visible)
                        {
                            textBox.Visibility = Visibility.Hidden;
                        }
                        break;
                    case State.LineEnd:
                        noMenu = true;
                        nextState(State.Select);
                        break;
                    default:
                        break;
                }
                update();
            }


            /// <summary>
            /// マウスが動いた時
            /// </summary>
            public override void mouseMove()
            {
                // In Select, the hovered point index is tracked as the possible start of an edge.
                // In LineEnd, the preview end and its colour are worked out: blue means a click
                // will add an edge, and magenta means it is rejected (pointInedx2 = -1).
                switch (opState)
                {
                    case State.AddPoint:
                        base.mouseMove();
                        break;
                    case State.Select:
                        linePoint[0] = Mouse;
                        pointInedx = getPointIndex(Mouse, control.grid);
                        break;
                    case State.LineEnd:
                        linePoint[1] = Mouse;
                        pointInedx2 = getPointIndex(Mouse, control.grid);
                        // The end is a different point not yet linked to the start. If the segment
                        // crosses no edge, it snaps to that point. If it crosses a two-point edge,
                        // it is accepted only when that edge closes a triangle with the start
                        // point and the perpendicular foot lies on it; the preview then ends at
                        // the foot.
                        if (pointInedx2 != -1 && pointInedx != pointInedx2 && linked(pointInedx, pointInedx2) == null)
                        {
                            var link = crossLink(points[pointInedx].Point, points[pointInedx2].Point);
                            if (link == null)
                            {
                                linePoint[1] = points[pointInedx2].Point;
                                linkLine.Stroke = System.Windows.Media.Brushes.Blue;
                            }
                            else if (link.il.Length == 2)
                            {
                                if (isTriangle(pointInedx, link) && triangleHeight(pointInedx, link, out Point pt))
                                {
                                    var link2 = crossLink(points[pointInedx].Point, pt);
                                    if (link == link2)
                                    {
                                        linePoint[1] = pt;
                                        linkLine.Stroke = System.Windows.Media.Brushes.Blue;
                                        break;
                                    }
                                }
                                pointInedx2 = -1;
                                linkLine.Stroke = System.Windows.Media.Brushes.Magenta;
                            }
                        }
                        else
                        {
                            // When no valid end point is hovered, the segment from the start to
                            // the mouse is tested against triangle edges. A hit whose
                            // perpendicular foot lies on the edge, reached without crossing
                            // another edge first, sets the -2 value and snaps the preview to the
                            // foot.
                            targetLink = crossLink(points[pointInedx].Point, Mouse);
                            if (targetLink != null)
                            {
                                if (isTriangle(pointInedx, targetLink) && triangleHeight(pointInedx, targetLink, out Point pt))
                                {
                                    var link2 = crossLink(points[pointInedx].Point, pt);
                                    if (targetLink == link2)
                                    {
                                        pointInedx2 = -2;
                                        linePoint[1] = pt;
                                        linkLine.Stroke = System.Windows.Media.Brushes.Blue;
                                        break;
                                    }
                                }
                            }
                            targetLink = null;
                            pointInedx2 = -1;
                            linkLine.Stroke = System.Windows.Media.Brushes.Magenta;
                        }
                        break;
                }
                update();
            }
            /// <summary>
            /// Returns the three indices in ascending order, whatever order they arrive in. For
            /// (5,2,7), only the last test holds (b ≤ a ≤ c), which gives (2,5,7). isTriangle uses
            /// this to compare triangles regardless of vertex order.
            /// </summary>
            private Tuple<int, int, int> normalTriangle(int a, int b, int c)
            {
                bool ab = a < b;
                bool bc = b < c;
                bool ca = c < a;
                if (ab && bc) return new Tuple<int, int, int>(a, b, c);
                if (bc && ca) return new Tuple<int, int, int>(b, c, a);
                if (ca && ab) return new Tuple<int, int, int>(c, a, b);
                if (!bc && !ab) return new Tuple<int, int, int>(c, b, a);
                if (!ca && !bc) return new Tuple<int, int, int>(a, c, b);
                if (!ab && !ca) return new Tuple<int, int, int>(b, a, c);

                return null;
            }
            /// <summary>
            /// Sets p to the foot of the perpendicular from point i0 to the line through the link's
            /// first two points. The result is true only if that foot lies within the segment; if
            /// no foot is found, p stays at the point itself and the result is false.
            /// </summary>
            private bool triangleHeight(int i0, CadLink cl, out Point p)
            {
                p = points[i0].Point;
                var p0 = points[cl.il[0]].Point;
                var p1 = points[cl.il[1]].Point;
                //点から直線に下ろした垂線の交点
                CadCom.getLineParams(p0, p1, out double A, out double B, out double C);
                double x = p.X, y = p.Y;
                if (CadCom.getOnLinePoint(A, B, C, ref x, ref y))
                {
                    p = new Point(x, y);
                    return CadCom.isOnlineSpan(p, p0, p1);
                }
                return false;
            }
            /// <summary>
            /// Checks whether point i0 and the two ends of link cl form a triangle made of existing
            /// two-point links. It builds a graph with one node per point, follows every path cur →
            /// n2 → n3 that leads back to cur through exactly one link, and compares the sorted
            /// triple with the sorted query. Example: with links 0-1, 1-2 and 2-0, querying point 2
            /// against link 0-1 matches (0,1,2).
            /// </summary>
            private bool isTriangle(int i0, CadLink cl)
            {
                var nt0 = normalTriangle(i0, cl.il[0], cl.il[1]);

                //全ての座標をノードに追加
                Node[] nodes = new Node[points.Count];
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = new Node() { index = i, use = false };
                }
                //座標同士をリンクで接続する
                //現在の線
                foreach (CadLink link in links)
                {
                    if (link.il.Length == 2)
                    {
                        // The link's position in links is stored on both graph edges, so linkUsed
                        // can mark which links a found triangle has already used.
                        int indx = links.IndexOf(link);
                        nodes[link.il[0]].Add(new CadGraph.Link(link.il[1], link.length, indx));
                        nodes[link.il[1]].Add(new CadGraph.Link(link.il[0], link.length, indx));
                    }
                }
                foreach (var n in nodes)
                {
                    // linkUsed is reset for each starting node; a triangle is compared again only
                    // if at least one of its three links has not been seen from that node.
                    bool[] linkUsed = new bool[links.Count];
                    int cur = n.index;
                    foreach (var n2 in n.links)
                    {
                        foreach (var n3 in nodes[n2.index].links.Where(x => x.index != cur).ToArray())
                        {
                            var n4 = nodes[n3.index].links.Where(x => x.index == cur).ToArray();
                            if (n4.Length == 1)
                            {
                                var nn = new int[] { n2.link, n3.link, n4[0].link };
                                if (!linkUsed[nn[0]] || !linkUsed[nn[1]] || !linkUsed[nn[2]])
                                {
                                    linkUsed[nn[0]] = linkUsed[nn[1]] = linkUsed[nn[2]] = true;
                                    var nt1 = normalTriangle(cur, n2.index, n3.index);
                                    if (nt0.Item1 == nt1.Item1 && nt0.Item2 == nt1.Item2 && nt0.Item3 == nt1.Item3)
                                    {
                                        return true;
                                    }
                                    Console.WriteLine($"({cur},{n2.index},{n3.index})");
                                }
                            }
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// リロードされたときに呼ばれる
            /// </summary>
            public void updateData()
            {
                updateLabels();
            }
            /// <summary>
            /// 文字の更新
            /// </summary>
            public void updateLabels()
            {
                // Returns immediately while CommandProcessing is set. Otherwise the old lines and
                // labels are removed before newLabels creates new ones, so nothing is drawn twice,
                // and the point markers are redrawn last.
                if (CommandProcessing) return;

                removeLabels();

                //テキストボックス作成
                newLabels();
                updatePointMarks();

            }

            /// <summary>
            /// OK時の処理。表示するもの（panelView.ShikichiData） に追加
            /// </summary>
            public override bool storeData()
            {
                // The rubber line is hidden, and makeLink runs inside doInvoke between the two
                // snapshots, so undo can restore the links and areas as they were before it ran.
                // The method returns true.
                rubberLine.Visibility = Visibility.Hidden;
                #region
                ShikichiData oldData = new ShikichiData();
                ShikichiData newData = new ShikichiData();
                (new ShikichiCommand("線の追加", control.Cad.Figure, this)
                {
                    doInvoke = () =>
                    {
                        oldData.save(links, areas);
                        makeLink();
                        newData.save(links, areas);
                        updateCadSite();
                    },
                    doRedo = () =>
                    {
                        newData.load(ref links, ref areas);
                        vm.Links = links;
                        vm.Areas = areas;
                        setEventHandlers();
                        updateCadSite();
                    },
                    doUndo = () =>
                    {
                        oldData.load(ref links, ref areas);
                        vm.Links = links;
                        vm.Areas = areas;
                        setEventHandlers();
                        updateCadSite();
                    },
                }).invoke();
                #endregion
                return true;
            }

            private void removeLabels()
            {

                // Hides the text box and deletes every Line and Label that has a Tag; untagged
                // elements, and shapes of other types, stay on the canvas.
                textBox.Visibility = Visibility.Hidden;
                //以前あったものは削除（線とラベル）
                List<UIElement> uiDels = new List<UIElement>();
                foreach (var ui in control.canvas.Children)
                {
                    if (ui is Line && ((Line)ui).Tag != null)
                    {
                        uiDels.Add((UIElement)ui);
                    }
                    else if (ui is Label && ((Label)ui).Tag != null)
                    {
                        uiDels.Add((UIElement)ui);
                    }
                }
                // Removal runs over the collected list, not over canvas.Children, for the same
                // reason as in updatePointMarks.
                foreach (var ui in uiDels)
                {
                    control.canvas.Children.Remove(ui);
                }
            }
        }
    }
}

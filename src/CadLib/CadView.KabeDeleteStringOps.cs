/*
 * Mouse-driven CAD editing operations, each a CadView operation that reacts to clicks, mouse moves
 * and scale changes and turns finished input into an undoable command on control.cad.Figure. Wall
 * deletion works either by two clicks on wall lines or by a dragged rectangle; both gather
 * matching CadRoom and CadDraws elements by their geometry and pass them, with the view model's
 * DeleteType and IsStroked, to a delete command. StringOp edits a CadText in an on-canvas
 * RichTextBox and commits it when the box loses focus. FilletOp swaps one polygon corner for a
 * tangent arc. BasePolygonOp2 collects polygon vertices in a static list shared by every instance,
 * and ShikichiCommand keeps its op's CommandProcessing flag raised while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using IxbeZo.Commands;
using IxbeZo.Constants;
using IxbeZo.Custom;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views;
using IxbeZo.Views.Info;
using static IxbeZo.ViewModels.ShikichiUserControlViewModel;

namespace IxbeZo.CadLib
{
	public partial class CadView : UserControl
	{
		internal partial class KabeDeleteOp : CadView.BaseLineOp
		{
			/// <summary>
			/// Two-step pick: the first click fixes point[0] and the second fixes point[1], each
			/// taken from LineMouse, so both clicks must land on a line.
			/// </summary>
			public override void leftButtonDown()
			{
				int stepOfState = this.state;
				if (stepOfState == 0)
				{
					if (this.LineMouse == null)
					{
						return;
					}
					// Both ends start at the same spot so the rubber line has zero length until
					// the second pick.
					this.point[0] = (this.point[1] = this.LineMouse.Value);
					this.state = 1;
				}
				else if (stepOfState == 1)
				{
					// A second pick closer than 1.0 to the first is ignored, and state stays 1.
					if (this.LineMouse == null || CadCom.dist(this.point[0], this.LineMouse.Value) < 1.0)
					{
						return;
					}
					this.point[1] = this.LineMouse.Value;
					// If no wall is found, state stays 1, so the user can try another second point
					// without re-picking the first.
					if (this.storeData())
					{
						this.state = 0;
					}
				}
				// Runs after either branch, but not after the early returns.
				this.updateRubber();
			}

			public override void rightButtonDown()
			{
				base.rightButtonDown();
				this.updateLine();
			}

			public override void mouseMove()
			{
				base.mouseMove();
				this.updateLine();
			}

			public override void scaleChanged()
			{
				base.scaleChanged();
				this.updateLine();
			}

			public override bool storeData()
			{
				// A zero-length pick would match any wall touching the point, so it is refused and
				// false is returned.
				if (CadCom.almostZero(CadCom.dist2(this.point[0], this.point[1])))
				{
					return false;
				}
				List<CadElement> targetWalls = this.getTargetWalls(new Point[] { this.point[0], this.point[1] });
				if (targetWalls.Count == 0)
				{
					return false;
				}
				// Command construction and invoke come first, then dataChanged and redraw, so
				// listeners and the redraw both see the figure after deletion.
				new CadView.KabeDeleteCommand(this.Name, this.control.cad.Figure, targetWalls, this.point, vm.DeleteType, vm.IsStroked).invoke();
				Action dataChanged = this.control.dataChanged;
				if (dataChanged != null)
				{
					dataChanged();
				}
				this.control.redraw();
				return true;
			}

			/// <summary>
			/// Returns each wall element with a straight edge on which any of the given points
			/// lies. Each element is added at most once.
			/// </summary>
			private List<CadElement> getTargetWalls(params Point[] param)
			{
				List<CadElement> list = new List<CadElement>();
				foreach (CadElement cadElement in this.control.cad.Figure.WallItems)
				{
					CadGeometry cadGeometry = null;
					// Only CadRoom and CadDraws elements with a geometry are checked; any other
					// WallItems entry is skipped.
					if (cadElement is CadRoom)
					{
						cadGeometry = (cadElement as CadRoom).getCadGeometry();
						if (cadGeometry == null)
						{
							continue;
						}
					}
					else if (!(cadElement is CadDraws) || (cadGeometry = ((ICadGeometry)(cadElement as CadDraws)).getCadGeometry()) == null)
					{
						continue;
					}
					for (int i = 0; i < cadGeometry.Points.Count; i++)
					{
						// Arc segments are not tested, so a click on a curved wall edge finds
						// nothing there.
						if (cadGeometry.Points[i] is GeomPoint)
						{
							Point startPoint = cadGeometry.Points[i].Point;
							// The modulo closes the outline: with 4 vertices, i = 3 tests the edge
							// from vertex 3 back to vertex 0.
							Point endPoint = cadGeometry.Points[(i + 1) % cadGeometry.Points.Count].Point;
							if (param.Where((Point x) => CadCom.isOnlineSpan(x, startPoint, endPoint)).Count<Point>() > 0)
							{
								list.Add(cadElement);
								// One matching edge is enough, so the element is not added twice.
								break;
							}
						}
					}
				}
				return list;
			}

			public override void finish(CadView.OpStatus status)
			{
				// Cleared before base.finish so no line highlight state outlives the operation.
				this.isMouseOnLine = false;
				base.finish(status);
			}
		}

		internal class KabeDeleteRangeOp : CadView.BaseRectOp
		{
			public override string Name
			{
				get
				{
					return "壁消去範囲選択";
				}
			}

			/// <summary>
			/// Supplies DeleteType and IsStroked to the range delete command.
			/// </summary>
			private KabeDeleteUserControlViewModel vm;

			public KabeDeleteRangeOp(CadView control, KabeDeleteUserControlViewModel vm) : base(control)
			{
				this.vm = vm;
				// Passing null to lineStyle leaves the choice of rectangle style to the base
				// class.
				this.lineStyle(null);
			}

			/// <summary>
			/// The size labels are added to each canvas the operation is shown on, in addition to
			/// whatever base.changeView adds.
			/// </summary>
			public override void changeView(CadView control)
			{
				base.changeView(control);
				control.canvas.Children.Add(this.xlen);
				control.canvas.Children.Add(this.ylen);
			}

			/// <summary>
			/// Shows the drag rectangle's width and height beside its edges. Both labels are hidden
			/// while no drag is active (state 0).
			/// </summary>
			private void updateLabels()
			{
				if (this.control.tf == null)
				{
					return;
				}
				if (this.state == 0)
				{
					this.xlen.Visibility = Visibility.Hidden;
					this.ylen.Visibility = Visibility.Hidden;
					return;
				}
				// Sizes are in the same units as points, before the control.tf transform, so a
				// drag from (0,0) to (1500,0.5) shows "1500" and "0.5" under the "#####0.##"
				// format.
				double width = Math.Abs(this.points[0].X - this.points[1].X);
				double height = Math.Abs(this.points[0].Y - this.points[1].Y);
				double centerX = (this.points[0].X + this.points[1].X) / 2.0;
				double centerY = (this.points[0].Y + this.points[1].Y) / 2.0;
				double x = this.points[1].X;
				double y = this.points[1].Y;
				this.xlen.Visibility = Visibility.Visible;
				this.ylen.Visibility = Visibility.Visible;
				this.xlen.Content = width.ToString("#####0.##");
				this.ylen.Content = height.ToString("#####0.##");
				// Each label is anchored at the middle of the rectangle edge that passes through
				// points[1].
				Point xPosition = this.control.tf.Transform(new Point(centerX, y));
				Point yPosition = this.control.tf.Transform(new Point(x, centerY));
				// Positioning is deferred to Loaded priority so ActualWidth and ActualHeight
				// reflect the new Content before they are used to offset the labels.
				this.control.Dispatcher.BeginInvoke(new Action(delegate()
				{
					// When y is below centerY, xlen moves up by its own height. Otherwise its top
					// sits on the edge. ylen does the same horizontally using x and centerX.
					double offsetY = (y < centerY) ? (-this.xlen.ActualHeight) : 0.0;
					this.xlen.SetValue(Canvas.LeftProperty, xPosition.X - this.xlen.ActualWidth / 2.0);
					this.xlen.SetValue(Canvas.TopProperty, xPosition.Y + offsetY);
					double offsetX = (x < centerX) ? (-this.ylen.ActualWidth) : 0.0;
					this.ylen.SetValue(Canvas.LeftProperty, yPosition.X + offsetX);
					this.ylen.SetValue(Canvas.TopProperty, yPosition.Y - this.ylen.ActualHeight / 2.0);
				}), DispatcherPriority.Loaded, new object[0]);
			}

			/// <summary>
			/// Half-transparent white background keeps the number readable over drawn lines.
			/// </summary>
			private Label xlen = new Label
			{
				FontSize = 16.0,
				Background = new SolidColorBrush(Color.FromArgb(128, byte.MaxValue, byte.MaxValue, byte.MaxValue))
			};

			private Label ylen = new Label
			{
				FontSize = 16.0,
				Background = new SolidColorBrush(Color.FromArgb(128, byte.MaxValue, byte.MaxValue, byte.MaxValue))
			};

			public override void leftButtonDown_start()
			{
                base.leftButtonDown_start();
                this.updateLabels();
			}

			public override void leftButtonDown_end()
			{
				base.leftButtonDown_end();
				this.updateLabels();
			}

			public override void rightButtonDown()
			{
				base.rightButtonDown();
				this.updateLabels();
			}

			public override void mouseMove()
			{
				base.mouseMove();
				this.updateLabels();
			}

			public override void scaleChanged()
			{
				base.scaleChanged();
				this.updateLabels();
			}

			/// <summary>
			/// Deletes walls that lie fully inside the rectangle or whose edges cross its border.
			/// Returns false only for an empty rectangle.
			/// </summary>
			public override bool storeData()
			{
				this.setRect();
				if (this.rect.IsEmpty)
				{
					return false;
				}
				// Candidates are all rooms plus CadDraws drawn on the Wall layer. This is a
				// broader set than the WallItems used by the two-click delete.
				List<CadElement> candidates = (from x in this.control.cad.Figure.items
				where x is CadRoom || ((x.drawLayer & CadFigure.Layer.Wall) != 0 && x is CadDraws)
				select x).ToList<CadElement>();
				List<CadElement> targets = new List<CadElement>();
				foreach (CadElement ceorg in candidates)
				{
					CadGeometry cadGeometry = null;
					// CadDraws is tested first, so an element that is both types takes the
					// CadDraws geometry path.
					if (ceorg is CadDraws)
					{
						cadGeometry = ((ICadGeometry)(ceorg as CadDraws)).getCadGeometry();
						if (cadGeometry == null)
						{
							continue;
						}
					}
					else if (ceorg is CadRoom && (cadGeometry = (ceorg as CadRoom).getCadGeometry()) == null)
					{
						continue;
					}
					bool flag = false;
					// Looks for any geometry point outside the rectangle. If none is found, the
					// whole element is inside and is taken at once.
					using (List<CadGeom>.Enumerator enumerator = cadGeometry.Points.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							if (!this.rect.Contains(enumerator.Current.Point))
							{
								flag = true;
								break;
							}
						}
					}
					if (!flag)
					{
						targets.Add(ceorg);
					}
					else
					{
						flag = false;
						// A partly outside element is taken only if some segment, including the
						// closing one, crosses a rectangle edge. A wall that merely encloses the
						// rectangle has no crossing and is kept.
						for (int i = 0; i < cadGeometry.Points.Count; i++)
						{
							if (this.getCrossPoints(cadGeometry, i, this.rect).Count > 0)
							{
								targets.Add(ceorg);
								flag = true;
								break;
							}
						}
					}
				}
				if (targets.Count == 0)
				{
					// Nothing matched: no command runs, but true is still returned.
					return true;
				}
				new CadView.KabeDeleteRangeCommand(this.Name, this.control.cad.Figure, targets, this.rect, vm.DeleteType, vm.IsStroked).invoke();
				Action dataChanged = this.control.dataChanged;
				if (dataChanged != null)
				{
					dataChanged();
				}
				return true;
			}

			/// <summary>
			/// Corners in perimeter order, so each corner and the next (wrapping from BottomLeft to
			/// TopLeft) form one rectangle edge.
			/// </summary>
			private List<Point> rectPointsList(Rect rect)
			{
				if (rect.IsEmpty)
				{
					return null;
				}
				return new List<Point>
				{
					rect.TopLeft,
					rect.TopRight,
					rect.BottomRight,
					rect.BottomLeft
				};
			}

			/// <summary>
			/// Collects where the segment starting at geometry point index meets the four rectangle
			/// edges. The segment ends at the next point, wrapping to point 0. The rect must not be
			/// empty, since rectPointsList then returns null.
			/// </summary>
			private List<Point> getCrossPoints(CadGeometry cg, int index, Rect rect)
			{
				List<Point> crossPoints = new List<Point>();
				List<Point> rectPoints = this.rectPointsList(rect);
				CadGeom cadGeom = cg.Points[index];
				CadGeom geom = cg.Points[(index + 1) % cg.Points.Count];
				// A GeomPoint segment is straight and uses line intersection; a GeomArc segment
				// uses its stored h with the next point as its end. Other geom types add nothing.
				if (cadGeom is GeomPoint)
				{
					for (int i = 0; i < rectPoints.Count; i++)
					{
						Point crossPoint = default(Point);
						if (CadCom.intersectionPoint(rectPoints[i], rectPoints[(i + 1) % rectPoints.Count], cadGeom.Point, geom.Point, ref crossPoint))
						{
							crossPoints.Add(crossPoint);
						}
					}
				}
				else if (cadGeom is GeomArc)
				{
					GeomArc geomArc = cadGeom as GeomArc;
					for (int j = 0; j < rectPoints.Count; j++)
					{
						crossPoints.AddRange(CadCom.crossLineAndArc(rectPoints[j], rectPoints[(j + 1) % rectPoints.Count], geomArc.Point, geom.Point, geomArc.h).ToList<Point>());
					}
				}
				return crossPoints;
			}
		}

		private class DebugOp : CadView.BaseOp
		{
			public override string Name
			{
				get
				{
					return "デバッグ入力";
				}
			}

			private Point[] point = new Point[2];

			public DebugOp(CadView control) : base(control)
			{
			}

			/// <summary>
			/// Each left click places one element; there is no rubber band or second step.
			/// </summary>
			public override void leftButtonDown()
			{
				base.leftButtonDown();
                this.storeData();
			}

			public override bool storeData()
			{
				// Places a CadStatic built with argument 3 at the mouse, at half scale, through
				// the same undoable InputCadElement command used for text.
				CadElement ce = new CadStatic(3)
				{
					location = base.Mouse,
					Scale = 0.5,
					FloorStyle = HeyaStyleType.Real
				};
				new CadView.InputCadElement(this.Name, this.control.cad.Figure, ce).invoke();
				return true;
			}
		}

		public abstract class BasePolygonOp2 : CadView.BaseOp
		{
			public override string Name
			{
				get
				{
					return "多角形入力";
				}
			}
			/// <summary>
			/// Read as the current vertex count, both as the index passed to newCoordinate and by
			/// rightButtonDown to remove the last vertex.
			/// </summary>
			public int state;
			public Point lastPoint;
			/// <summary>
			/// Bound to rubberLine.Points in the constructor, so updateLines only has to refill
			/// this collection.
			/// </summary>
			private PointCollection linePoints = new PointCollection();
			protected Polyline rubberLine = new Polyline();
			public BasePolygonOp2(CadView control) : base(control)
			{
				this.rubberLine.Stroke = Brushes.Blue;
				this.rubberLine.StrokeDashArray = new DoubleCollection
				{
					3.0,
					1.0
				};
				this.rubberLine.StrokeThickness = 3.0;
				this.rubberLine.Points = this.linePoints;
				this.rubberLine.Visibility = Visibility.Hidden;
				// The rubber line is added to the canvas once, when the op is built, and stays
				// hidden until a vertex exists.
				control.canvas.Children.Add(this.rubberLine);
			}

			/// <summary>
			/// Adds the clicked point as a vertex, unless the point would make the outline invalid;
			/// a click on the first vertex closes and stores the polygon.
			/// </summary>
			public override void leftButtonDown()
			{
				base.leftButtonDown();
				this.lastPoint = base.Mouse;
				if (state > 1)
				{
					Coordinate previous = points[state - 1];
					Point point = default(Point);
                    // A click lying on the last segment would fold back onto it, so it is ignored.
                    if (CadCom.isOnlineSpan(this.lastPoint, previous.Point, points[state - 2].Point))
					{
						return;
					}
					// Checks the new segment from previous to the click against every earlier,
					// non-adjacent segment. With state 3, only i = 0 runs, testing
					// points[0]→points[1]. A crossing at the click point itself is allowed.
					for (int i = 0; i < state - 2; i++)
					{
						Coordinate start = points[i];
						Coordinate end = points[i + 1];
						if (CadCom.crossPoint(start.Point, end.Point, previous.Point, lastPoint, ref point) && CadCom.isOnlineSpan(point, start.Point, end.Point) && CadCom.isOnlineSpan(point, previous.Point, lastPoint) && !point.Equals(lastPoint))
						{
							return;
						}
					}
					// Clicking exactly on the first vertex closes the polygon. Points are cleared
					// only when storeData succeeds, and the click is never added as a vertex.
					if (this.state > 0 && points[0].Equals(this.lastPoint))
					{
						if (this.storeData())
						{
							this.state = 0;
							points = new CoordinateCollection();
						}
						return;
					}
					// Refuses a segment that would pass through the first vertex without closing
					// on it.
					if (CadCom.isOnlineSpan(points[0].Point, previous.Point, this.lastPoint))
					{
						return;
					}
				}
				points.Add(this.newCoordinate(base.Mouse.X, base.Mouse.Y, this.state));
			}

			/// <summary>
			/// Overridable so subclasses can store a Coordinate subtype; i is the vertex index.
			/// </summary>
			protected virtual Coordinate newCoordinate(double x, double y, int i)
			{
				return new Coordinate(x, y, i);
			}

			/// <summary>
			/// Static, so every BasePolygonOp2 instance reads and edits the same vertex list.
			/// </summary>
			public static CoordinateCollection points = new CoordinateCollection();

			public override void mouseMove()
			{
				base.mouseMove();
				this.lastPoint = base.Mouse;
				this.updateLines();
			}

			/// <summary>
			/// Removes the last vertex, at index state - 1 after the decrement. Does nothing when
			/// no vertex exists.
			/// </summary>
			public override void rightButtonDown()
			{
				base.rightButtonDown();
				if (this.state > 0)
				{
					this.state--;
					points.RemoveAt(this.state);
				}
				this.updateLines();
			}

			public override void scaleChanged()
			{
				base.scaleChanged();
				this.updateLines();
			}

			/// <summary>
			/// Redraws the rubber outline from all stored vertices plus the cursor, all passed
			/// through control.tf, and updates the guide text.
			/// </summary>
			public void updateLines()
			{
				if (this.control.tf == null)
				{
					return;
				}
				this.linePoints.Clear();
				foreach (Coordinate coordinate in points)
				{
					Point item = this.control.tf.Transform(coordinate.Point);
					this.linePoints.Add(item);
				}
				if (this.state > 0)
				{
					Point current = this.control.tf.Transform(this.lastPoint);
					this.linePoints.Add(current);
					base.Guide("左クリック：次の点入力、右クリック：１点戻る");
				}
				else
				{
					base.Guide("左クリック：始点入力");
				}
				this.rubberLine.Visibility = ((this.state == 0) ? Visibility.Hidden : Visibility.Visible);
			}
		}

		/// <summary>
		/// 敷地コマンド
		/// </summary>
		public class ShikichiCommand : LambdaCommand
		{
			public ShikichiCommand(string message, CadFigure fig, ShikichiOp sop) : base(message, fig)
			{
				this.op = sop;
			}

			/// <summary>
			/// A nested invoke while this op is already processing runs doInvoke directly, skipping
			/// base.invoke and the flag and updateData steps. The outer call refreshes the op once
			/// when it ends.
			/// </summary>
			public override void invoke()
			{
				if (this.op.CommandProcessing)
				{
					Action doInvoke = this.doInvoke;
					if (doInvoke == null)
					{
						return;
					}
					doInvoke();
					return;
				}
				else
				{
					this.op.CommandProcessing = true;
					base.invoke();
					this.op.CommandProcessing = false;
					this.op.updateData();
					return;
				}
			}

			/// <summary>
			/// Redo and undo raise the same flag around the base call and refresh the op
			/// afterwards, matching invoke.
			/// </summary>
			public override void redo()
			{
				this.op.CommandProcessing = true;
				base.redo();
				this.op.CommandProcessing = false;
				this.op.updateData();
			}

			public override void undo()
			{
				this.op.CommandProcessing = true;
				base.undo();
				this.op.CommandProcessing = false;
				this.op.updateData();
			}

			private CadView.ShikichiOp op;
		}

		internal class StringOp : CadView.BaseOp
		{
			public override string Name
			{
				get
				{
					return "文字入力";
				}
			}

			/// <summary>
			/// 0 means no text is being edited; 1 means the edit box is open at lastPoint.
			/// </summary>
			private int state;
			private Point lastPoint;
			private FontControllerViewModel fvm;
			/// <summary>
			/// The text element being edited. It stays hidden until controlCompleted and is set to
			/// null once it has been committed.
			/// </summary>
			private CadText ct;
			private Border border = new Border
			{
				BorderBrush = Brushes.Blue,
				BorderThickness = new Thickness(1.0)
			};

			private RichTextBox richTextBox = new RichTextBox
			{
				BorderBrush = Brushes.Blue,
				Width = 100.0
			};

			/// <summary>
			/// Fonts are reset and the box emptied before changeView puts it on the canvas hidden.
			/// </summary>
			public StringOp(CadView control, FontControllerViewModel fvm) : base(control)
			{
				this.fvm = fvm;
				fvm.SetDefaultFonts(null);
				this.initializeText();
				this.changeView(control);
			}

			public override void changeView(CadView control)
			{
				base.changeView(control);
				Style style = new Style(typeof(Paragraph));
				style.Setters.Add(new Setter(Block.MarginProperty, new Thickness(1.0)));
				// changeView may be called more than once (BaseOp.changeView allows it), so the style
				// is set by key and the box is taken from any previous canvas before being added.
				this.richTextBox.Resources[typeof(Paragraph)] = style;
				(this.richTextBox.Parent as Panel)?.Children.Remove(this.richTextBox);
				control.canvas.Children.Add(this.richTextBox);
				// Removing before adding keeps repeated changeView calls from attaching the
				// handlers twice.
				this.richTextBox.LostFocus -= new RoutedEventHandler(this.LostFocus);
				this.richTextBox.LostFocus += new RoutedEventHandler(this.LostFocus);
				this.richTextBox.TextChanged -= new TextChangedEventHandler(this.TextChanged);
				this.richTextBox.TextChanged += new TextChangedEventHandler(this.TextChanged);
				this.hideControl();
			}

			/// <summary>
			/// The first click starts a new hidden CadText at the click and opens the edit box; a
			/// second click hides the box and returns to state 0.
			/// </summary>
			public override void leftButtonDown()
			{
				base.leftButtonDown();
				int num = this.state;
				if (num == 0)
				{
					this.lastPoint = base.Mouse;
					this.ct = new CadText();
					this.ct.tag = "string";
					this.ct.RichText = string.Empty;
					this.ct.TextAlignment = TextAlignment.Left;
					this.ct.Text = string.Empty;
					this.ct.Location = this.lastPoint;
					this.ct.visible = false;
					this.initializeText();
					this.state = 1;
					this.updateControl();
					return;
				}
				if (num != 1)
				{
					return;
				}
				this.hideControl();
				// Sets the font colour picker's RatioOfTransparent to 10 when the edit box is
				// closed.
				this.control.mainVM.fontCon.FontColorPicker.ViewModel.RatioOfTransparent = 10;
				this.state = 0;
			}

			public override void scaleChanged()
			{
				base.scaleChanged();
				this.setPosition();
				this.changeFontScale();
				this.setWidth(this.richTextBox);
			}

			public override bool storeData()
			{
				this.state = 0;
				return base.storeData();
			}

			public override void finish(CadView.OpStatus status)
			{
				// Handlers are detached before the box leaves the canvas so no further text or
				// focus event reaches this op.
				this.richTextBox.LostFocus -= new RoutedEventHandler(this.LostFocus);
				this.richTextBox.TextChanged -= new TextChangedEventHandler(this.TextChanged);
				this.control.canvas.Children.Remove(this.richTextBox);
				base.finish(status);
			}

			private void updateControl()
			{
				if (this.state == 0)
				{
					return;
				}
				this.richTextBox.Visibility = Visibility.Visible;
				this.richTextBox.MinWidth = 1.0;
				this.richTextBox.MinHeight = 1.0;
				// The initial width comes from ct.MaxWidth; for example, a MaxWidth of 0 gives (0
				// + 600) / 30 = 20.
				this.richTextBox.Width = (this.ct.MaxWidth + 600.0) / 30.0;
				this.setPosition();
				this.changeFontScale();
				this.richTextBox.Focus();
				// The caret goes to the end so typing appends to any existing content.
				this.richTextBox.CaretPosition = this.richTextBox.Document.ContentEnd;
				this.richTextBox.ScrollToEnd();
			}

			private void hideControl()
			{
				this.richTextBox.Visibility = Visibility.Hidden;
			}

			private void changeFontScale()
			{
				if (this.richTextBox.Document == null || this.ct == null)
				{
					return;
				}
				// The box is scaled by 30 times control.tf's M11 and M22 and rotated by the text
				// angle. The same factor 30 appears in setPosition and controlCompleted, and all
				// must agree for the box and the stored text to line up.
				TransformGroup value = new TransformGroup
				{
					Children = 
					{
						new ScaleTransform(this.control.tf.Value.M11 * 30.0, this.control.tf.Value.M22 * 30.0),
						new RotateTransform(this.ct.Angle)
					}
				};
				this.richTextBox.RenderTransform = value;
			}

			/// <summary>
			/// Copies the edited document and the current font settings into ct. Location is reset
			/// to lastPoint here, so the alignment shift in controlCompleted is applied once from
			/// the click point.
			/// </summary>
			public void controlChanged(string value)
			{
				if (string.IsNullOrEmpty(value) || this.ct == null)
				{
					return;
				}
				// XamlReader.Parse throws on malformed XAML. Content that parses to something
				// other than a FlowDocument is ignored.
				object obj = XamlReader.Parse(value);
				if (!(obj is FlowDocument))
				{
					return;
				}
				FlowDocument flowDocument = obj as FlowDocument;
				this.richTextBox.Document = flowDocument;
				this.changeFontScale();
				this.richTextBox.Document.TextAlignment = this.fvm.RTextAlignment;
				this.ct.RichText = value;
				this.ct.Text = TextUtils.GetText(flowDocument);
				this.ct.fontName = this.fvm.Font.ToString();
				this.ct.fontSize = this.fvm.FontSize * CommonConst.FONT_SCALE;
				this.ct.fontWeight = (this.fvm.IsBold ? FontWeights.Bold : FontWeights.Normal);
				this.ct.fontStyle = (this.fvm.IsItalic ? FontStyles.Italic : FontStyles.Normal);
				this.ct.Color = this.fvm.FontColorBrush.Color;
				this.ct.isUnderline = this.fvm.WithUnderLine;
				this.ct.TextAlignment = this.fvm.RTextAlignment;
				this.ct.isFringing = AppStorage.Instance.CadSetting.StringFont.IsFringing;
				this.ct.isFraming = AppStorage.Instance.CadSetting.StringFont.IsFraming;
				this.ct.LabelColor = this.fvm.FontBackColorBrush.Color;
				this.ct.FontTransparency = this.fvm.FontTransparency;
				this.ct.isTate = this.fvm.IsVerticalWriting;
				this.ct.Location = this.lastPoint;
			}

			public void controlCompleted()
			{
				if (this.ct == null)
				{
					return;
				}
				// Empty or whitespace-only text is not committed; ct stays alive and hidden.
				if (string.IsNullOrEmpty(this.ct.Text) || string.IsNullOrWhiteSpace(this.ct.Text))
				{
					return;
				}
				this.ct.visible = true;
				if (this.fvm.RTextAlignment == TextAlignment.Center)
				{
					// The anchor moves down by half the box height. Left text also moves right and
					// right text moves left by half the box width, both times 30. For example,
					// left alignment with Width 40 and ActualHeight 20 shifts by (+600, +300).
					this.ct.Location = new Point(this.ct.Location.X, this.ct.Location.Y + this.richTextBox.ActualHeight * 30.0 / 2.0);
				}
				else if (this.fvm.RTextAlignment == TextAlignment.Right)
				{
					this.ct.Location = new Point(this.ct.Location.X - this.richTextBox.Width * 30.0 / 2.0, this.ct.Location.Y + this.richTextBox.ActualHeight * 30.0 / 2.0);
				}
				else
				{
					this.ct.Location = new Point(this.ct.Location.X + this.richTextBox.Width * 30.0 / 2.0, this.ct.Location.Y + this.richTextBox.ActualHeight * 30.0 / 2.0);
				}
				new CadView.InputCadElement(this.Name, this.control.cad.Figure, this.ct).invoke();
				// Cleanup waits until Loaded priority. ct is cleared before initializeText, so the
				// TextChanged it raises reaches setPosition with ct null and does nothing.
				this.control.Dispatcher.BeginInvoke(new Action(delegate()
				{
					this.hideControl();
					this.control.redraw();
					this.ct = null;
					this.initializeText();
				}), DispatcherPriority.Loaded, new object[0]);
			}

			/// <summary>
			/// Refreshes only the frame, fringe and label colour from the application settings,
			/// then marks ct modified.
			/// </summary>
			public void frameChanged()
			{
				if (this.ct == null)
				{
					return;
				}
				this.ct.isFraming = AppStorage.Instance.CadSetting.StringFont.IsFraming;
				this.ct.isFringing = AppStorage.Instance.CadSetting.StringFont.IsFringing;
				this.ct.LabelColor = AppStorage.Instance.CadSetting.StringFont.LabelColor;
				this.ct.modified();
			}

			public void alignmentChanged()
			{
				this.setPosition();
			}

			/// <summary>
			/// Losing focus is the commit path: the box content is serialized to XAML, read back
			/// through controlChanged, then committed.
			/// </summary>
			private void LostFocus(object sender, RoutedEventArgs e)
			{
				this.controlChanged(XamlWriter.Save(this.richTextBox.Document));
				this.controlCompleted();
			}

			private void TextChanged(object sender, TextChangedEventArgs e)
			{
				this.setWidth(sender as RichTextBox);
			}

			private void setWidth(RichTextBox richTextBox)
			{
				// Width follows the measured text, including trailing spaces, plus 20. Typing
				// spaces therefore widens the box, and the box is repositioned because right and
				// centre placement depend on width.
				richTextBox.Width = richTextBox.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 20.0;
				this.setPosition();
			}

			private void setPosition()
			{
				if (this.ct == null)
				{
					return;
				}
				// The translated origin is ct.Location itself, which conv then maps to the canvas
				// position.
				Matrix matrix = default(Matrix);
				matrix.Translate(this.ct.Location.X, this.ct.Location.Y);
				Point p = this.conv(matrix.Transform(new Point(0.0, 0.0)));
				if (this.fvm.RTextAlignment == TextAlignment.Center)
				{
					// Centre text has its left edge moved left by half the scaled box width and
					// right text by the full width, so the click point stays at the text's middle
					// or right end.
					Canvas.SetLeft(this.richTextBox, p.X - this.richTextBox.Width * this.control.tf.Value.M11 * 30.0 / 2.0);
					Canvas.SetTop(this.richTextBox, p.Y);
					return;
				}
				if (this.fvm.RTextAlignment == TextAlignment.Right)
				{
					Canvas.SetLeft(this.richTextBox, p.X - this.richTextBox.Width * this.control.tf.Value.M11 * 30.0);
					Canvas.SetTop(this.richTextBox, p.Y);
					return;
				}
				Canvas.SetLeft(this.richTextBox, p.X);
				Canvas.SetTop(this.richTextBox, p.Y);
			}

			public void initializeText()
			{
				TextUtils.SetText(this.richTextBox, string.Empty);
				this.applyFont();
			}

			/// <summary>
			/// Applies every font setting from fvm to the selection, or to the whole document when
			/// nothing is selected, then sets alignment.
			/// </summary>
			public void applyFont()
			{
				TextRange textRange = this.richTextBox.Selection;
				if (textRange == null || textRange.IsEmpty)
				{
					textRange = new TextRange(this.richTextBox.Document.ContentStart, this.richTextBox.Document.ContentEnd);
				}
				textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, this.fvm.Font);
				textRange.ApplyPropertyValue(TextElement.FontSizeProperty, (double)this.fvm.FontSize);
				textRange.ApplyPropertyValue(TextElement.FontWeightProperty, this.fvm.IsBold ? FontWeights.Bold : FontWeights.Normal);
				textRange.ApplyPropertyValue(TextElement.FontStyleProperty, this.fvm.IsItalic ? FontStyles.Italic : FontStyles.Normal);
				textRange.ApplyPropertyValue(TextElement.ForegroundProperty, this.fvm.FontColorBrush);
				textRange.ApplyPropertyValue(Inline.TextDecorationsProperty, this.fvm.WithUnderLine ? TextDecorations.Underline : null);
				this.richTextBox.Document.TextAlignment = this.fvm.RTextAlignment;
			}

			/// <summary>
			/// Applies only the one property named by type. Background changes nothing, and any
			/// unlisted value sets only the document alignment.
			/// </summary>
			public void changeFont(TextElementType type)
			{
				TextRange textRange = this.richTextBox.Selection;
				if (textRange == null || textRange.IsEmpty)
				{
					textRange = new TextRange(this.richTextBox.Document.ContentStart, this.richTextBox.Document.ContentEnd);
				}
				switch (type)
				{
				case TextElementType.FontFamily:
					textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, this.fvm.Font);
					return;
				case TextElementType.FontSize:
					textRange.ApplyPropertyValue(TextElement.FontSizeProperty, (double)this.fvm.FontSize);
					return;
				case TextElementType.FontWeight:
					textRange.ApplyPropertyValue(TextElement.FontWeightProperty, this.fvm.IsBold ? FontWeights.Bold : FontWeights.Normal);
					return;
				case TextElementType.FontStyle:
					textRange.ApplyPropertyValue(TextElement.FontStyleProperty, this.fvm.IsItalic ? FontStyles.Italic : FontStyles.Normal);
					return;
				case TextElementType.Foreground:
					textRange.ApplyPropertyValue(TextElement.ForegroundProperty, this.fvm.FontColorBrush);
					return;
				case TextElementType.TextDecoration:
					textRange.ApplyPropertyValue(Inline.TextDecorationsProperty, this.fvm.WithUnderLine ? TextDecorations.Underline : null);
					return;
				case TextElementType.Background:
					break;
				default:
					this.richTextBox.Document.TextAlignment = this.fvm.RTextAlignment;
					break;
				}
			}

			public bool isFocused()
			{
				return this.richTextBox.Visibility == Visibility.Visible && this.richTextBox.IsFocused;
			}
		}

		private partial class FilletOp : CadView.BaseOp
		{
			public override string Name
			{
				get
				{
					return "角丸め";
				}
			}

			private CadElement ce;

			private int index;

			private Path rubberArc = new Path
			{
				Stroke = Brushes.Blue,
				StrokeThickness = 3.0,
				StrokeDashArray = new DoubleCollection
				{
					3.0,
					1.0
				},
				IsHitTestVisible = false
			};

			private Point[] po = new Point[3];

			private Point mp;

			private int orgGrid;

			/// <summary>
			/// po holds the previous, corner and next vertices, with wrapping: for index 0 of 5
			/// points the previous vertex is point 4.
			/// </summary>
			public FilletOp(CadView control, CadElement ce, int index) : base(control)
			{
				this.isFreeGrid = true;
				this.ce = ce;
				this.index = index;
				this.orgGrid = control.cad.CadSetting.GridNumber;
				CadGeometry cadGeometry = ((ICadGeometry)ce).getCadGeometry();
				this.po[0] = cadGeometry.Points[(index - 1 + cadGeometry.Points.Count) % cadGeometry.Points.Count].Point;
				this.po[1] = cadGeometry.Points[index].Point;
				this.po[2] = cadGeometry.Points[(index + 1) % cadGeometry.Points.Count].Point;
				this.changeView(control);
				// The grid is forced to 10 while filleting; finish restores the value saved in
				// orgGrid.
				control.SetGrid(10);
			}

			public override void changeView(CadView control)
			{
				base.changeView(control);
				this.rubberArc.Visibility = Visibility.Hidden;
				control.canvas.Children.Add(this.rubberArc);
			}

			public override void leftButtonUp()
			{
				base.leftButtonUp();
				Point[] np = new Point[2];
				double h;
				double r;
				// filletPoint returns the two tangent points in np. If it fails, no command runs
				// but the operation still finishes with OK.
				if (CadCom.filletPoint(this.po[0], this.po[1], this.po[2], this.mp, out np[0], out np[1], out r, out h))
				{
					new CadView.FilletOp.FilletCommand(this.control.cad.Figure, delegate()
					{
						double arcH;
						double arcR;
						CadCom.getArcParams(np[0], np[1], this.po[1], out arcH, out arcR);
						CadGeometry cadGeometry = ((ICadGeometry)this.ce).getCadGeometry();
						GeomArc arc = new GeomArc();
						GeomPoint endPoint = new GeomPoint();
						// The corner vertex is removed, then endPoint and arc are each inserted at
						// index. This leaves the arc at index and endPoint at index + 1, so the
						// arc runs from np[0] to np[1].
						cadGeometry.Points.RemoveAt(this.index);
						// The sign of arcH from getArcParams selects the arc direction.
						arc.revflag = (arcH > 0.0);
						arc.Point = np[0];
						endPoint.Point = np[1];
						cadGeometry.Points.Insert(this.index, endPoint);
						cadGeometry.Points.Insert(this.index, arc);
						arc.refp = this.po[1];
						arc.h = arcH;
						arc.r = arcR;
						arc.reft = GeomArc.refType.tangent;
						this.ce.modified();
						this.control.redraw();
					}).invoke();
				}
				this.finish(CadView.OpStatus.OK);
			}

			public override void finish(CadView.OpStatus status)
			{
				// The base finish runs first, then the grid changed in the constructor is
				// restored.
				base.finish(status);
				this.control.SetGrid(this.orgGrid);
			}

			public override void mouseMove()
			{
				base.mouseMove();
				// The preview arc is rebuilt on each move and shown from the first move on.
				this.rubberArc.Data = this.getGeometry();
				this.rubberArc.Visibility = Visibility.Visible;
			}
		}
	}
}

/*
 * Holds the mouse-driven input operations that belong to CadView, plus the helpers that load a
 * picture file as the back item. Each operation adds its on-screen helpers (labels, rubber lines,
 * handles) to control.canvas in changeView. After each button, move or scale event it refreshes
 * them from the model-space points and maps them to screen through control.tf. Label placement is
 * deferred through the dispatcher so each label's measured size is known. storeData turns finished
 * input into a closed CadGeometry passed to newKabe, a dimension, a view change, or an edit of the
 * first item on the Back layer.
 */
using IxbeZo.ViewModels;
using IxbeZo.Views.Dialog;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace IxbeZo.CadLib {
	/// <summary>
	/// CadView.xaml の相互作用ロジック
	/// </summary>
	public partial class CadView : UserControl, IComponentConnector {
		partial class KabeRectOp : BaseRectOp {
			public override void changeView(CadView control) {
				base.changeView(control);
				this.xlen.Visibility = Visibility.Hidden;
				this.ylen.Visibility = Visibility.Hidden;
				// The labels are added to the canvas hidden, so nothing shows until the first
				// point is fixed.
				control.canvas.Children.Add(this.xlen);
				control.canvas.Children.Add(this.ylen);
				updateLabels();
			}
			/// <summary>
			/// Shows the width and height of the rectangle spanned by points[0] and points[1]. For
			/// points (0,0) and (300,200): w=300, h=200, cx=150, cy=100, mx=300, my=200. The width
			/// label is centred on the horizontal edge through points[1], and the height label sits
			/// on the vertical edge through points[1].
			/// </summary>
			private void updateLabels() {
				// Without a transform there is no screen position to place the labels at, so
				// nothing is changed.
				if (control.tf == null) return;
				if (state == 0) {
					this.xlen.Visibility = Visibility.Hidden;
					this.ylen.Visibility = Visibility.Hidden;
					return;
				}
				double w = Math.Abs(points[0].X - points[1].X);
				double h = Math.Abs(points[0].Y - points[1].Y);
				double cx = (points[0].X + points[1].X) / 2;
				double cy = (points[0].Y + points[1].Y) / 2;
				double mx = points[1].X;
				double my = points[1].Y;
				this.xlen.Visibility = Visibility.Visible;
				this.ylen.Visibility = Visibility.Visible;
				// The format drops trailing zeros and keeps at most two decimals, so 1234.567
				// shows as "1234.57" and 5 shows as "5".
				this.xlen.Content = w.ToString("#####0.##");
				this.ylen.Content = h.ToString("#####0.##");
				Point xpo = control.tf.Transform(new Point(cx, my));
				Point ypo = control.tf.Transform(new Point(mx, cy));
				// Runs at Loaded priority, after layout has measured the new Content, so
				// ActualWidth and ActualHeight fit the new text.
				control.Dispatcher.BeginInvoke(new Action(() => {
					// When my < cy the label is lifted by its own height, which moves it to the
					// other side of the edge. In the 300×200 example my > cy, so both offsets stay
					// 0.
					double ydelta = my < cy ? -xlen.ActualHeight : 0;
					Canvas.SetLeft(xlen, xpo.X - xlen.ActualWidth / 2);
					Canvas.SetTop(xlen, xpo.Y + ydelta);
					double xdelta = mx < cx ? -ylen.ActualWidth : 0;
					Canvas.SetLeft(ylen, ypo.X + xdelta);
					Canvas.SetTop(ylen, ypo.Y - ylen.ActualHeight / 2);
				}), DispatcherPriority.Loaded);
			}
			public override void leftButtonDown_start() {
				base.leftButtonDown_start();
				updateLabels();
			}
			public override void leftButtonDown_end() {
				base.leftButtonDown_end();
				updateLabels();
			}
			public override void rightButtonDown() {
				base.rightButtonDown();
				updateLabels();
			}
			public override void mouseMove() {
				base.mouseMove();
				updateLabels();
			}
			public override void scaleChanged() {
				base.scaleChanged();
				updateLabels();
			}

			/// <summary>
			/// Rejects a rectangle with zero width or height. Otherwise it stores the four corners
			/// in order TopLeft, TopRight, BottomRight, BottomLeft as a closed loop.
			/// </summary>
			public override bool storeData() {
				this.setRect();
				if (0 == this.rect.Width.CompareTo(0) || 0 == this.rect.Height.CompareTo(0)) return false;
				CadGeometry cg = new CadGeometry();
				cg.loop = true;
				var gp = new GeomPoint[] {
					new GeomPoint() { Point = this.rect.TopLeft },
					new GeomPoint() { Point = this.rect.TopRight },
					new GeomPoint() { Point = this.rect.BottomRight },
					new GeomPoint() { Point = this.rect.BottomLeft },
				};
				for (int i = 0; i < 4; i++) {
					cg.Add(gp[i]);
				}
				newKabe(cg, vm);
				return true;
			}
		}
		internal class KabePolyOp : BasePolygonOp {
			public override string Name => "壁多角形入力";
			private KabeHasiraUserControlViewModel vm;

			/// <summary>
			/// Semi-transparent white background keeps the length text readable over the drawing.
			/// </summary>
			private Label xlen = new Label {
				FontSize = 16,
				Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
			};
			private Label ylen = new Label {
				FontSize = 16,
				Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
			};

			public KabePolyOp(CadView control, KabeHasiraUserControlViewModel vm) : base(control) {
				this.vm = vm;
				changeView(control);
			}
			public override void changeView(CadView control) {
				base.changeView(control);
				this.xlen.Visibility = Visibility.Hidden;
				this.ylen.Visibility = Visibility.Hidden;
				control.canvas.Children.Add(this.xlen);
				control.canvas.Children.Add(this.ylen);
			}
			/// <summary>
			/// Measures the segment from the last fixed vertex points[state-1] to the cursor
			/// position lastPoint, split into its horizontal and vertical parts.
			/// </summary>
			private void updateLabels() {
				if (control.tf == null) return;
				if (state == 0) {
					this.xlen.Visibility = Visibility.Hidden;
					this.ylen.Visibility = Visibility.Hidden;
					return;
				}
				int p = state - 1;
				double w = Math.Abs(points[p].X - this.lastPoint.X);
				double h = Math.Abs(points[p].Y - this.lastPoint.Y);
				double cx = (points[p].X + this.lastPoint.X) / 2;
				double cy = (points[p].Y + this.lastPoint.Y) / 2;
				// A part of exactly zero length hides its label, so a purely horizontal segment
				// shows only the width.
				this.xlen.Visibility = 0d.CompareTo(w) != 0 ? Visibility.Visible : Visibility.Hidden;
				this.ylen.Visibility = 0d.CompareTo(h) != 0 ? Visibility.Visible : Visibility.Hidden;
				this.xlen.Content = w.ToString("#####0.##");
				this.ylen.Content = h.ToString("#####0.##");
				Point xpo = control.tf.Transform(new Point(cx, this.lastPoint.Y));
				Point ypo = control.tf.Transform(new Point(this.lastPoint.X, cy));
				control.Dispatcher.BeginInvoke(new Action(() => {
					Canvas.SetLeft(xlen, xpo.X - xlen.ActualWidth / 2);
					Canvas.SetTop(xlen, xpo.Y);
					Canvas.SetLeft(ylen, ypo.X);
					Canvas.SetTop(ylen, ypo.Y - ylen.ActualHeight / 2);
				}), DispatcherPriority.Loaded);
			}
			public override void leftButtonDown() {
				base.leftButtonDown();
				updateLabels();
			}
			public override void rightButtonDown() {
				base.rightButtonDown();
				updateLabels();
			}
			public override void mouseMove() {
				base.mouseMove();
				updateLabels();
			}
			public override void scaleChanged() {
				base.scaleChanged();
				updateLabels();
			}

			/// <summary>
			/// The polygon is rejected when its area from CadCom.area is below 0.0001 in magnitude,
			/// as when points are collinear or repeated.
			/// </summary>
			public override bool storeData() {
				var area = CadCom.area(this.points);
				if (Math.Abs(area) < 0.0001) return false;
				CadGeometry cg = new CadGeometry();
				cg.loop = true;
				var count = points.Count;
				for (var i = 0; i < count; i++) {
					GeomPoint gp = new GeomPoint();
					// A negative area means the opposite winding, so the points are copied in
					// reverse. Every stored loop then has positive area as CadCom.area measures
					// it.
					if (area < 0) {
						gp.Point = points[count - i - 1];
					} else {
						gp.Point = points[i];
					}
					cg.Add(gp);
				}
				newKabe(cg, vm);
				return true;
			}
		}
		internal class KabeArcOp : BaseArc2Op {
			public override string Name => "壁円弧入力";
			private KabeHasiraUserControlViewModel vm;

			public KabeArcOp(CadView control, KabeHasiraUserControlViewModel vm) : base(control) {
				this.vm = vm;
			}

			public override bool storeData() {
				CadGeometry cg = getCadGeometry();
				if (cg == null) { return false; }
				// The arc geometry is reversed when needed, so each stored loop is clockwise
				// according to isClockwise.
				if (!cg.isClockwise()) {
					cg.reverse();
				}
				cg.loop = true;
				newKabe(cg, vm);
				return true;
			}
		}

		internal class SunpouOp : BaseOp {
			public override string Name => "寸法入力";
			/// <summary>
			/// 0 means no point fixed, 1 means points[0] is fixed and points[1] follows the mouse,
			/// and 2 means both ends are fixed and points[2] (the offset point) follows the mouse.
			/// </summary>
			private int state = 0;
			protected Point[] points = new Point[3];
			/// <summary>
			/// Copy of the last stored dimension's points. A Ctrl-click reads it to chain the next
			/// dimension.
			/// </summary>
			private Point[] lastPoints = new Point[3];
			/// <summary>
			/// Angle in degrees returned by CadDimension.makeForm. It rotates the length label.
			/// </summary>
			private double kakudo;
			private bool upFlag;
			Label lenLabel = new Label {
				FontSize = 8,
				Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
				Padding = new Thickness(0, 0, 0, 0),
				Visibility = Visibility.Hidden
			};
			private Line rubberLine = new Line {
				Stroke = Brushes.Blue,
				StrokeThickness = 1
			};
			/// <summary>
			/// Dashed yellow line drawn over the solid blue one while the second end is being
			/// placed.
			/// </summary>
			private Line _rubberLine = new Line {
				Stroke = Brushes.Yellow,
				StrokeDashArray = new DoubleCollection { 3, 3 },
				StrokeThickness = 1
			};
			private Line rubberLineS = new Line {
				Stroke = Brushes.Blue,
				StrokeThickness = 1
			};
			private Line rubberLineE = new Line {
				Stroke = Brushes.Blue,
				StrokeThickness = 1
			};
			public SunpouOp(CadView control) : base(control) {
				changeView(control);
			}
			public override void changeView(CadView control) {
				base.changeView(control);
				this.lenLabel.Visibility = Visibility.Hidden;
				control.canvas.Children.Add(this.lenLabel);
				control.canvas.Children.Add(this.rubberLine);
				control.canvas.Children.Add(this._rubberLine);
				control.canvas.Children.Add(this.rubberLineS);
				control.canvas.Children.Add(this.rubberLineE);
			}
			private void updateLabels() {
				if (control.tf == null) return;
				switch (state) {
					case 0:
						this.lenLabel.Visibility = Visibility.Hidden;
						this.rubberLine.Visibility = Visibility.Hidden;
						this._rubberLine.Visibility = Visibility.Hidden;
						this.rubberLineS.Visibility = Visibility.Hidden;
						this.rubberLineE.Visibility = Visibility.Hidden;
						break;

					case 1: {
						this.rubberLineS.Visibility = Visibility.Hidden;
						this.rubberLineE.Visibility = Visibility.Hidden;
						this.lenLabel.Visibility = Visibility.Hidden;
						Point s = control.tf.Transform(this.points[0]);
						Point e = control.tf.Transform(this.points[1]);
						this.rubberLine.X1 = s.X;
						this.rubberLine.Y1 = s.Y;
						this.rubberLine.X2 = e.X;
						this.rubberLine.Y2 = e.Y;
						this._rubberLine.X1 = s.X;
						this._rubberLine.Y1 = s.Y;
						this._rubberLine.X2 = e.X;
						this._rubberLine.Y2 = e.Y;
						this.rubberLine.Visibility = Visibility.Visible;
						this._rubberLine.Visibility = Visibility.Visible;
						break;
					}

					case 2:
						// makeForm builds the dimension shape. sunpos[0]→[2] and [2]→[3] feed
						// rubberLineS and rubberLineE, [1]→[3] feeds rubberLine, and sunpos[4]
						// anchors the text.
						Point[] sunpos = CadDimension.makeForm(this.points, out upFlag, out kakudo);
						Point sp = control.tf.Transform(sunpos[0]);
						Point ep = control.tf.Transform(sunpos[2]);
						this.rubberLineS.X1 = sp.X;
						this.rubberLineS.Y1 = sp.Y;
						this.rubberLineS.X2 = ep.X;
						this.rubberLineS.Y2 = ep.Y;
						sp = control.tf.Transform(sunpos[1]);
						ep = control.tf.Transform(sunpos[3]);
						this.rubberLine.X1 = sp.X;
						this.rubberLine.Y1 = sp.Y;
						this.rubberLine.X2 = ep.X;
						this.rubberLine.Y2 = ep.Y;
						sp = control.tf.Transform(sunpos[2]);
						ep = control.tf.Transform(sunpos[3]);
						this.rubberLineE.X1 = sp.X;
						this.rubberLineE.Y1 = sp.Y;
						this.rubberLineE.X2 = ep.X;
						this.rubberLineE.Y2 = ep.Y;
						double len = CadCom.dist(this.points[0], this.points[1]);
						this.lenLabel.Content = len.ToString("#####0.##");
						control.Dispatcher.BeginInvoke(new Action(() => {
							// テキスト位置
							Matrix m = new Matrix(1.0, 0.0, 0.0, 1.0, -this.lenLabel.ActualWidth / 2, -this.lenLabel.ActualHeight / 2);
							double cos = Math.Cos(kakudo / 180 * Math.PI);
							double sin = Math.Sin(kakudo / 180 * Math.PI);
							m = Matrix.Multiply(m, new Matrix(cos, sin, -sin, cos, 0, 0));

							sp = control.tf.Transform(sunpos[4]);
							ep = control.tf.Transform(sunpos[4]);
							this.lenLabel.RenderTransform = new MatrixTransform(m);
							// Font size follows the zoom: with M11 = 0.05 the text is 16.5.
							this.lenLabel.FontSize = 330 * control.tf.Value.M11;
							Canvas.SetLeft(lenLabel, sp.X);
							Canvas.SetTop(lenLabel, sp.Y);
						}), DispatcherPriority.Loaded);

						this.lenLabel.Visibility = Visibility.Visible;
						this.rubberLineS.Visibility = Visibility.Visible;
						this.rubberLineE.Visibility = Visibility.Visible;
						this.rubberLine.Visibility = Visibility.Visible;
						this._rubberLine.Visibility = Visibility.Hidden;
						break;

					default:
						break;
				}
			}
			public override void leftButtonDown() {
				base.leftButtonDown();
				switch (state) {
					case 0:
						// Both ends start at the click, so the rubber line has zero length until
						// the mouse moves.
						this.points[0] = this.points[1] = this.Mouse;
						this.state = 1;
						// With Ctrl held, one click makes a dimension chained to the previous one.
						// If lastPoints were (0,0)→(100,0) and the click is (250,30): v=(1,0),
						// u=(150,30), dot=150, so pos[0]=(100,30), pos[1]=(250,30). That measures
						// 150 along the previous direction and reuses the previous offset point
						// lastPoints[2].
						if (pressCtrl()) {
							var cde = new CadDimension();
							Vector v = new Vector(lastPoints[1].X - lastPoints[0].X, lastPoints[1].Y - lastPoints[0].Y);
							v.Normalize();
							Vector u = new Vector(points[0].X - lastPoints[1].X, points[0].Y - lastPoints[1].Y);
							double dot = Vector.Multiply(v, u);
							cde.pos[0] = new Point(points[0].X - v.X * dot, points[0].Y - v.Y * dot);
							cde.pos[1] = this.points[0];
							cde.pos[2] = this.lastPoints[2];
							cde.makeCadElement();
							// If the dimension cannot be made, state stays 1 and input continues
							// normally from the clicked point.
							if (cde.CheckMake()) {
								new InputCadElement(Name, control.cad.Figure, cde).invoke();
								this.state = 0;
								// Only the ends are updated. lastPoints[2] keeps the offset, so
								// further Ctrl-clicks keep extending the same chain.
								this.lastPoints[0] = cde.pos[0];
								this.lastPoints[1] = cde.pos[1];
							}
						}
						break;

					case 1:
						this.points[1] = this.points[2] = this.Mouse;
						// A second point equal to the first stays in state 1, which rules out
						// zero-length dimensions.
						if (!CadCom.almostEqu(this.points[0], this.points[1])) {
							this.state = 2;
						}
						break;

					case 2: {
							var cde = new CadDimension();
							cde.pos[0] = this.points[0];
							cde.pos[1] = this.points[1];
							cde.pos[2] = this.points[2];
							cde.makeCadElement();
							if (cde.CheckMake()) {
								new InputCadElement(Name, control.cad.Figure, cde).invoke();
								this.state = 0;
								// Saves all three points so a following Ctrl-click can chain from
								// this dimension.
								Array.Copy(this.points, this.lastPoints, this.lastPoints.Length);
							}
						}
						break;
				}
				updateLabels();
			}
			public override void mouseMove() {
				base.mouseMove();
				// The mouse always drives the point of the current state. In state 0 that is
				// points[0], which is not drawn.
				this.points[state] = this.Mouse;
				updateLabels();
			}
			public override void rightButtonDown() {
				base.rightButtonDown();
				// Steps back one state and moves the point that is active again to the mouse, so
				// the rubber display jumps to the cursor.
				if (0 < state) state--;
				this.points[state] = this.Mouse;
				updateLabels();
			}
			public override void scaleChanged() {
				base.scaleChanged();
				updateLabels();
			}
		}
		internal class ViewRectOp : BaseRectOp {
			public override string Name => "範囲表示";
			private DoubleCollection dash = new DoubleCollection { 2, 2 };
			private Cursor zoomcur;
			public ViewRectOp(CadView control) : base(control) {
				// Custom zoom cursor loaded from the application resources. It is shown while the
				// mouse is over the control.
				var sr = App.GetResourceStream(new Uri("/Resources/zoomup.cur", UriKind.Relative));
				this.zoomcur = new Cursor(sr.Stream);
				this.isFreeGrid = true;
				changeView(control);
			}

			public override void changeView(CadView control) {
				base.changeView(control);
				lineStyle(dash);
				// Detaching before attaching keeps a repeated changeView from registering the
				// handlers twice.
				control.MouseEnter -= this.mouseEnter;
				control.MouseEnter += this.mouseEnter;
				control.MouseLeave -= this.mouseLeave;
				control.MouseLeave += this.mouseLeave;
			}

			/// <summary>
			/// True between the first and second left click of the area. The second click ends the
			/// operation with OK.
			/// </summary>
			bool EreaSelecting;

			public override void mouseEnter(object sender, MouseEventArgs e) {
				System.Windows.Input.Mouse.OverrideCursor = this.zoomcur;
			}
			public override void mouseLeave(object sender, MouseEventArgs e) {
				System.Windows.Input.Mouse.OverrideCursor = null;
			}

			/// <summary>
			/// Returns the coordinate unchanged, so the zoom rectangle is never snapped to the
			/// grid.
			/// </summary>
			public override double onGrid(double d) {
				return d;
			}

			public override void mouseMove() {
				base.mouseMove();
			}
			public override void rightButtonDown() {
				// A right click with no corner fixed cancels the operation. Otherwise it steps
				// back and clears the selecting flag, so the next left click starts a new area.
				if (this.state == 0) {
					this.finish(OpStatus.Cancel);
				} else {
					this.EreaSelecting = false;
					base.rightButtonDown();
				}
			}
			public override void leftButtonDown() {
				if (!this.EreaSelecting) {
					this.EreaSelecting = true;
					base.leftButtonDown();
				} else {
					this.EreaSelecting = false;
					base.leftButtonDown();
					this.finish(OpStatus.OK);
				}
			}

			public override bool storeData() {
				this.setRect();
				// The view is fitted to the rectangle, and the result of setView becomes the
				// result of storing.
				return control.setView(this.rect, 0);
			}

			public override void draw(DrawingContext dc, double mag) {
				// The dashed rectangle is drawn only while its first corner is fixed.
				if (state == 1) {
					base.draw(dc, mag);
				}
			}

			public override void finish(OpStatus status) {
				// Clears the override cursor and detaches the handlers so the zoom cursor does not
				// stay after the operation ends.
				System.Windows.Input.Mouse.OverrideCursor = null;
				control.MouseEnter -= this.mouseEnter;
				control.MouseLeave -= this.mouseLeave;
				base.finish(status);
			}
		}
		partial class KabeDeleteOp : BaseLineOp {
			public override string Name => "壁消去";
			private KabeDeleteUserControlViewModel vm;
			Label len = new Label {
				FontSize = 16,
				Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
				Padding = new Thickness(0)
			};
			private Line rubberLine = new Line {
				Stroke = Brushes.Yellow,
				StrokeThickness = 4,
				Visibility = Visibility.Hidden,
			};
			public KabeDeleteOp(CadView control, KabeDeleteUserControlViewModel vm) : base(control) {
				this.vm = vm;
				changeView(control);
				// Points are taken on existing lines instead of free positions.
				this.isMouseOnLine = true;
			}
			public override void changeView(CadView control) {
				base.changeView(control);
				setRubber(rubberLine);
				this.len.Visibility = Visibility.Hidden;
				control.canvas.Children.Add(this.len);
			}
			/// <summary>
			/// In state 1 it checks that a wall lies at point[0]. If none does, it hides the rubber
			/// line and label and goes back to state 0.
			/// </summary>
			private void updateLine() {
				if (control.tf == null) return;
				if (state == 0) {
					this.len.Visibility = Visibility.Hidden;
					return;
				}
				if (state == 1) {
					if (getTargetWalls(new Point[] { this.point[0] }).Count == 0) {
						hiddenRubber();
						this.len.Visibility = Visibility.Hidden;
						state = 0;
						return;
					}
					// The rubber line is as thick on screen as a wall of width Kabew at the
					// current zoom.
					this.rubberLine.StrokeThickness = control.cad.Figure.Kabew * control.tf.Value.M11;
					visibleRubber();
					this.len.Visibility = Visibility.Visible;
					double w = Math.Abs(point[0].X - point[1].X);
					double h = Math.Abs(point[0].Y - point[1].Y);
					double cx = (point[0].X + point[1].X) / 2;
					double cy = (point[0].Y + point[1].Y) / 2;
					var dist = CadCom.dist(point[0], point[1]);
					this.len.Content = dist.ToString("#####0.##");
					Point xpo = control.tf.Transform(new Point(cx, point[1].Y));
					Point ypo = control.tf.Transform(new Point(point[1].X, cy));
					control.Dispatcher.BeginInvoke(new Action(() => {
						// Left comes from xpo and top from ypo, which places the label at the
						// segment's midpoint. For a vertical segment (w = 0) it moves left by its
						// full width, and for a horizontal one (h = 0) up by its full height, so
						// it stays clear of the line.
						Canvas.SetLeft(len, (0d.CompareTo(w) != 0) ? xpo.X - len.ActualWidth / 2 : xpo.X - len.ActualWidth);
						Canvas.SetTop(len, (0d.CompareTo(h) != 0) ? ypo.Y - len.ActualHeight / 2 : ypo.Y - len.ActualHeight);
					}), DispatcherPriority.Loaded);
				}
			}
		}

		// 下絵にできるファイルの拡張子
		private static readonly string[] pictureExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff", ".svg" };

		/// <summary>
		/// 下絵にできるファイル(画像かSVG)かどうか
		/// </summary>
		public static bool isPictureFile(string path) {
			// The check ignores case, and a path with no extension gives "" and so returns false.
			return pictureExtensions.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant());
		}

		/// <summary>
		/// 画像かSVGのファイルを、表示範囲に収まる大きさで中央に置いて、現在の階の下絵にする(前の下絵と入れ替える)。
		/// 読めないファイルは例外
		/// </summary>
		public void loadBackPicture(string path) {
			// Files ending in .svg load as CadSvg, and all other files load as a raster CadImage.
			CadImage img = System.IO.Path.GetExtension(path).ToLowerInvariant() == ".svg" ? new CadSvg() : new CadImage();
			img.ImageData = File.ReadAllBytes(path);
			ImageSource src = img.getImageSource();
			img.Width = src.Width;
			img.Height = src.Height;
			// The visible region in model coordinates is the control's size mapped through imt. It
			// is empty while the control has no size.
			Rect view = size.IsEmpty ? Rect.Empty : Rect.Transform(new Rect(size), imt);
			if (!view.IsEmpty && src.Width > 0 && src.Height > 0) {
				// Fits the picture to 90% of the view, keeping its aspect ratio. For a 1000×800
				// view and a 2000×1000 image: ratio = min(0.5, 0.8)×0.9 = 0.45, giving 900×450
				// placed 50 and 175 in from the view's left and top.
				double ratio = Math.Min(view.Width / src.Width, view.Height / src.Height) * 0.9;
				img.Width = src.Width * ratio;
				img.Height = src.Height * ratio;
				img.location = new Point(view.X + (view.Width - img.Width) / 2, view.Y + (view.Height - img.Height) / 2);
			}
			CadFigure fig = cad.Figure;
			new InputActionCommand("下絵の読込", fig, () => {
				// Any earlier Back-layer items are removed, so at most one back picture remains,
				// and the new one goes at the start of items.
				fig.items.RemoveAll(x => x.drawLayer == CadFigure.Layer.Back);
				fig.items.Insert(0, img);
			}).invoke();
			dataChanged?.Invoke();
			redraw();
		}

		internal class BackHorizontalOp : BaseLineOp {

			private Fluent.ToggleButton tb;

			public override string Name => "水平線指定回転";

			public BackHorizontalOp(CadView control, Fluent.ToggleButton tb) : base(control) {
				control.mainVM.IsPointCur = false;
				this.isFreeGrid = true;
				this.tb = tb;
			}
			public override bool storeData() {
				this.isFreeGrid = true;
				// The drawn line gives the angle that must become horizontal. A line from (0,0) to
				// (100,100) gives 45°, so the back item is rotated by −45° about point[0].
				Vector v = new Vector(point[1].X - point[0].X, point[1].Y - point[0].Y);
				if (v.Length < 0.0001) {
					return false;
				}
				v.Normalize();
				double angle = Math.Atan2(v.Y, v.X) * 180 / Math.PI;
				// Only the first Back-layer item is rotated. Without one, nothing changes.
				CadElement ci = control.cad.Figure.items.Where(x => x.drawLayer == CadFigure.Layer.Back).FirstOrDefault();
				if (ci == null) {
					return false;
				}
				// The selection is replaced by the back item just before RotateCommand runs.
				control.cad.SelectItems.Clear();
				control.cad.SelectItems.Add(ci);
				ci.isSelected = true;
				new RotateCommand("水平線指定回転", control.cad.Figure, -angle, point[0]).invoke();
				control.dataChanged?.Invoke();
				control.redraw();
				return true;
			}
			public override void leftButtonDown() {
				this.isFreeGrid = true;
				base.leftButtonDown();
			}
			public override void mouseMove() {
				this.isFreeGrid = true;
				base.mouseMove();
				switch (this.state) {
					case 0:
						this.Guide("左クリック：水平線（左から右）始点を入力");
						break;
					case 1:
						this.Guide("左クリック：終点の入力、右クリック：始点入力に戻る");
						break;
					case 2:
						this.Guide("左クリック：終点の入力、右クリック：始点入力に戻る");
						break;
					default:break;
				}
			}
			public override void finish(OpStatus status) {
				base.finish(status);
				// Unchecks the toolbar button tied to this operation once it ends.
				tb.IsChecked = false;
			}
		}
		internal class BackSizeOp : BaseLineOp {
			Fluent.ToggleButton tb;

			public override string Name => "サイズ変更";

			public BackSizeOp(CadView control, Fluent.ToggleButton tb) : base(control) {
				control.mainVM.IsPointCur = false;
				this.isFreeGrid = true;
				this.tb = tb;
			}
			public override void leftButtonDown() {
				this.isFreeGrid = true;
				base.leftButtonDown();
			}
			public override void mouseMove() {
				this.isFreeGrid = true;
				base.mouseMove();
			}
			public override bool storeData() {
				// The drawn segment is the reference length. Segments shorter than 0.0001 are
				// rejected.
				Vector v = new Vector(point[1].X - point[0].X, point[1].Y - point[0].Y);
				if (v.Length < 0.0001) {
					return false;
				}
				CadElement ci = control.cad.Figure.items.Where(x => x.drawLayer == CadFigure.Layer.Back).FirstOrDefault();
				if (ci == null) {
					return false;
				}
				ImageSizeCorrection dialog = new ImageSizeCorrection();
				dialog.closeDelegate = (sender) => {
					new ModifyCadGeometryCommand(this.Name,
						control.cad.Figure,
						() => {
							// Scales the back item so the drawn length becomes the value typed in
							// the dialog. Drawing 250 and entering 1000 gives ratio 4, which
							// quadruples Width and Height.
							double ratio = dialog.LengthValue / v.Length;
							if (ci is CadImage) {
								((CadImage)ci).Width *= ratio;
								((CadImage)ci).Height *= ratio;
							} else if (ci is CadSvg) {
								((CadSvg)ci).Width *= ratio;
								((CadSvg)ci).Height *= ratio;
							}
						},
						ci).invoke();
					control.dataChanged?.Invoke();
					control.redraw();
				};
				dialog.Owner = App.Current.MainWindow;
				dialog.Module = control.cad.CadSetting.Module;
				// ShowDialog blocks until the dialog closes, and closeDelegate performs the
				// resize. The view is fitted only after that.
				dialog.ShowDialog();
				control.showFit();
				return true;
			}
			public override void finish(OpStatus status) {
				base.finish(status);
				tb.IsChecked = false;
			}
		}
		internal class BackBasePointOp : BaseOp {

			/// <summary>
			/// Set by finish so that clicks arriving after the operation has ended change nothing.
			/// </summary>
			private bool cancelled;

			private Fluent.ToggleButton tb;

			public override string Name => "基準点変更";

			public BackBasePointOp(CadView control, Fluent.ToggleButton tb) : base(control) {
				control.mainVM.IsPointCur = false;
				this.isFreeGrid = true;
				this.cancelled = false;
				this.tb = tb;
				changeView(control);
			}

			public override void changeView(CadView control) {
				base.changeView(control);
			}

			public override void rightButtonDown() {
				base.rightButtonDown();
				this.finish(OpStatus.Cancel);
			}

			public override void leftButtonDown() {
				base.leftButtonDown();
				if (cancelled) { return; }
				CadElement ci = control.cad.Figure.items.Where(x => x.drawLayer == CadFigure.Layer.Back).FirstOrDefault();
				if (ci == null) {
					return;
				}
				Action afterAction = null;
				if (ci is CadImage) {
					var img = (CadImage)ci;
					// Shifts the back item so the clicked point becomes the origin. With location
					// (100,50) and a click at (130,80), the new location is (−30,−30).
					var p = new Point(img.location.X - this.Mouse.X, img.location.Y - this.Mouse.Y);
					afterAction = () => {
						img.location = p;
					};
				} else if (ci is CadSvg) {
					var svg = (CadSvg)ci;
					var p = new Point(svg.location.X - this.Mouse.X, svg.location.Y - this.Mouse.Y);
					afterAction = () => {
						svg.location = p;
					};
				}

				// If the back item is neither CadImage nor CadSvg, afterAction stays null when
				// passed to the command.
				new ModifyCadGeometryCommand(
					Name,
					control.cad.Figure,
					afterAction, 
					ci).invoke();
				control.dataChanged?.Invoke();
				this.hideMarkers();
				control.showFit();
			}
			public override void mouseMove() {
				base.mouseMove();
				this.showMarkers();
			}

			public override void finish(OpStatus status) {
				this.cancelled = true;
				control.MouseLeave -= this.mouseLeave;
				tb.IsChecked = false;
				base.finish(status);
			}
		}
		class BackImageTrimOp : BaseOp {
			public override string Name => "トリミング";
			/// <summary>
			/// Four blue handles. changeView adds them to the canvas hidden.
			/// </summary>
			HandlePoint[] handles = new HandlePoint[] {
				new HandlePoint {
					Stroke   = Brushes.Blue,
					StrokeThickness = 1.3,
					SnapsToDevicePixels = true,
				},
				new HandlePoint {
					Stroke   = Brushes.Blue,
					StrokeThickness = 1.3,
					SnapsToDevicePixels = true,
				},
				new HandlePoint {
					Stroke   = Brushes.Blue,
					StrokeThickness = 1.3,
					SnapsToDevicePixels = true,
				},
				new HandlePoint {
					Stroke   = Brushes.Blue,
					StrokeThickness = 1.3,
					SnapsToDevicePixels = true,
				}
			};
			public BackImageTrimOp(CadView control) : base(control) {
				this.changeView(control);
			}
			public override void changeView(CadView control) {
				base.changeView(control);
				foreach (var handle in this.handles) {
					handle.Visibility = Visibility.Hidden;
					control.canvas.Children.Add(handle);
				}
			}
			public void setHandle() {
				CadElement ci = control.cad.Figure.items.Where(x => x.drawLayer == CadFigure.Layer.Back).FirstOrDefault();
			}
		}

	}
}

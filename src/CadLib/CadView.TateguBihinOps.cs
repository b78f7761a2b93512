/*
 * Implements CadView's interactive operations for tategu input and relocation, bihin placement,
 * hasira placement and kabe input, as nested classes derived from BaseOp, BaseLineOp or
 * BaseRectOp. The tategu and bihin operations keep an integer state that their mouse handlers or
 * result callback move forward and back. After each change a redraw method rebuilds WPF preview
 * shapes on control.canvas, mapping figure coordinates to the screen through control.tf. In
 * TateguRelocateOp, BihinOp and HasiraOp a confirmed input is wrapped in a command object over
 * control.cad.Figure and run with invoke. TateguRelocateOp reuses TateguOp's state constants.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization.Formatters.Binary;
using NLog;
using IxbeZo.ViewModels;
using IxbeZo.Utils;
using Newtonsoft.Json;

using static IxbeZo.CadLib.CadFigure;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 画面にCADを描いてユーザの入力を受けるコントロール
    /// </summary>
    public partial class CadView : UserControl
    {

#region Tategu Operation

        /// <summary>
        /// 建具入力の操作
        /// 始点、終点、確定
        /// </summary>
        internal partial class TateguOp : BaseOp
        {
            /// <summary>始点を指示の状態</summary>
            public const int STATE_INPUT_POINT0 = 0;
            /// <summary>終点を指示の状態</summary>
            public const int STATE_INPUT_POINT1 = 1;
            /// <summary>コーナー枠を指定の状態</summary>
            public const int STATE_INPUT_CORNER = 2;
            /// <summary>窓の開き部分を指示の状態</summary>
            public const int STATE_INPUT_SIGN = 3;

            /// <summary>
            /// Redraws the preview for the current state: the guide text, the rubber wall path, the
            /// tategu shape and the length label. The point array stays in figure coordinates and
            /// is converted to the screen with control.tf on every call. That is why this method is
            /// rerun from scaleChanged and after every result.
            /// </summary>
            public void updateRubbers()
            {
                switch (state)
                {
                    case STATE_INPUT_POINT0:
                        this.Guide("左クリック：始点入力");
                        // Before the start point is chosen nothing is previewed, so all three
                        // overlays are hidden.
                        this.rubberLine.Visibility = Visibility.Hidden;
                        this.tateguShape.Visibility = Visibility.Hidden;
                        this.tateguLength.Visibility = Visibility.Hidden;
                        break;
                    case STATE_INPUT_POINT1:
                        if (Tategu.isCornerWindow(seq))
                        {
                            this.Guide("左クリック：コーナーを指定");
                        }
                        else
                        {
                            this.Guide("左クリック：終点入力");
                        }
                        this.tateguShape.Visibility = Visibility.Hidden;
                        // tp holds the screen positions. getPoint receives both the screen and the
                        // figure points, so it can test an arc snap in figure units and still emit
                        // a screen vertex.
                        Point[] tp = new Point[2];
                        tp[0] = control.tf.Transform(point[0]);
                        tp[1] = control.tf.Transform(point[1]);
                        this.linePoints.Clear();
                        this.linePoints.Add(this.getPoint(tp[0], point[0], tp[1], point[1]));
                        this.linePoints.Add(this.getPoint(tp[1]));
                        // rubberLine.Data is rebuilt from cg after linePoints is refilled. The
                        // stroke is the wall thickness Kabew scaled by the horizontal zoom M11, so
                        // Kabew 120 at M11 0.5 gives a 60-pixel stroke.
                        this.rubberLine.Data = cg.getPathDraw(false);
                        this.rubberLine.StrokeThickness = control.cad.Figure.Kabew * control.tf.Value.M11;
                        this.rubberLine.Visibility = Visibility.Visible;

                        // 建具の辺の長さ：非表示を一旦表示することで辺にフィット
                        double wx = Math.Abs(point[0].X - point[1].X);
                        double wy = Math.Abs(point[0].Y - point[1].Y);

                        double midpoint_x = (point[0].X + point[1].X)/2;
                        double midpoint_y = (point[0].Y + point[1].Y)/2;
                        // The label is hidden only when both offsets are exactly zero, which
                        // happens right after the first click because the end point then equals
                        // the start point.
                        this.tateguLength.Visibility = ((0.0.CompareTo(wx) == 0) && (0.0.CompareTo(wy) == 0)) ? Visibility.Hidden : Visibility.Visible;

                        // The length is the Euclidean distance truncated to a whole figure unit.
                        // From (0,0) to (300,400) it is sqrt(90000+160000) = 500 and shows "500";
                        // a length of 300.9 would show "300".
                        double tlen = Math.Floor(Math.Sqrt(wx * wx + wy * wy));
                        tateguLength.Content = tlen.ToString("#####0.##");

                        // posもtateguLengthのActual幅が確定していないと計算できないので、描画後に行う
                        Point xpo = control.tf.Transform(new Point(midpoint_x, point[1].Y));
                        Point ypo = control.tf.Transform(new Point(point[1].X, midpoint_y));
                        // The delegate captures this call's locals, so each call queues its own
                        // values and a later call does not change an earlier queued position.
                        control.Dispatcher.BeginInvoke(
                            new Action(delegate () {
                                // A segment with extent in x gets the label centered on the
                                // midpoint. A purely vertical one (wx 0) puts the label's right
                                // edge at the line's x. Likewise a purely horizontal one (wy 0)
                                // puts the label's bottom at the line's y instead of centering it.
                                Canvas.SetLeft(tateguLength, (0.0.CompareTo(wx) != 0) ? xpo.X - tateguLength.ActualWidth / 2 : xpo.X - tateguLength.ActualWidth);
                                Canvas.SetTop(tateguLength, (0.0.CompareTo(wy) != 0) ? ypo.Y - tateguLength.ActualHeight / 2 : ypo.Y - tateguLength.ActualHeight);
                            }), System.Windows.Threading.DispatcherPriority.Loaded);
                        break;
                    // This is the corner window stage: point[1] is the corner and point[2] follows
                    // the mouse, so the rubber path has three vertices. Only the second leg,
                    // point[1] to point[2], is measured and labelled, using the same rules as the
                    // end-point stage.
                    case STATE_INPUT_CORNER:
                        this.Guide("左クリック：終点を指定");
                        Point[] tpa = new Point[3];
                        tpa[0] = control.tf.Transform(point[0]);
                        tpa[1] = control.tf.Transform(point[1]);
                        tpa[2] = control.tf.Transform(point[2]);
                        this.rubberLine.StrokeThickness = control.cad.Figure.Kabew * control.tf.Value.M11;
                        this.linePoints.Clear();
                        // Only the first leg can become an arc through getPoint's snap test. The
                        // later vertices are passed without p2 and are always plain points.
                        this.linePoints.Add(this.getPoint(tpa[0], point[0], tpa[1], point[1]));
                        this.linePoints.Add(this.getPoint(tpa[1]));
                        this.linePoints.Add(this.getPoint(tpa[2]));
                        this.rubberLine.Data = cg.getPathDraw(false);
                        this.rubberLine.Visibility = Visibility.Visible;

                        // 建具の辺の長さ：非表示を一旦表示することで辺にフィット
                        double wx2 = Math.Abs(point[1].X - point[2].X);
                        double wy2 = Math.Abs(point[1].Y - point[2].Y);

                        double midpoint_x2 = (point[1].X + point[2].X) / 2;
                        double midpoint_y2 = (point[1].Y + point[2].Y) / 2;
                        this.tateguLength.Visibility = ((0.0.CompareTo(wx2) == 0) && (0.0.CompareTo(wy2) == 0)) ? Visibility.Hidden : Visibility.Visible;

                        double tlen2 = Math.Floor(Math.Sqrt(wx2 * wx2 + wy2 * wy2));
                        tateguLength.Content = tlen2.ToString("#####0.##");

                        // posもtateguLengthのActual幅が確定していないと計算できないので、描画後に行う
                        Point xpo2 = control.tf.Transform(new Point(midpoint_x2, point[2].Y));
                        Point ypo2 = control.tf.Transform(new Point(point[2].X, midpoint_y2));
                        control.Dispatcher.BeginInvoke(
                            new Action(delegate () {
                                Canvas.SetLeft(tateguLength, (0.0.CompareTo(wx2) != 0) ? xpo2.X - tateguLength.ActualWidth / 2 : xpo2.X - tateguLength.ActualWidth);
                                Canvas.SetTop(tateguLength, (0.0.CompareTo(wy2) != 0) ? ypo2.Y - tateguLength.ActualHeight / 2 : ypo2.Y - tateguLength.ActualHeight);
                            }), System.Windows.Threading.DispatcherPriority.Loaded);
                        break;
                    case STATE_INPUT_SIGN:
                        // In the direction stage setupTateguShape picks dircode from the mouse
                        // side and draws the symbol. The rubber path keeps its third vertex only
                        // for corner windows, and the length label is hidden.
                        this.Guide("左クリック：方向入力し確定");
                        this.setupTateguShape();
                        Point[] atp = new Point[3];
                        atp[0] = control.tf.Transform(point[0]);
                        atp[1] = control.tf.Transform(point[1]);
                        atp[2] = control.tf.Transform(point[2]);
                        this.rubberLine.StrokeThickness = control.cad.Figure.Kabew * control.tf.Value.M11;
                        this.linePoints.Clear();
                        this.linePoints.Add(this.getPoint(atp[0], point[0], atp[1], point[1]));
                        this.linePoints.Add(this.getPoint(atp[1]));
                        if (Tategu.isCornerWindow(seq))
                        {
                            this.linePoints.Add(this.getPoint(atp[2]));
                        }

                        this.rubberLine.Data = cg.getPathDraw(false);
                        this.rubberLine.Visibility = Visibility.Visible;
                        this.tateguLength.Visibility = Visibility.Hidden;
                        break;
                }
            }

            /// <summary>
            /// Returns the path vertex for p1, which is a screen point. If p2 is given and the
            /// first snap (slcg1st/slidx1st) and the current snap in control.curSnap hit the same
            /// arc segment of the same geometry, the vertex becomes a GeomArc so the rubber follows
            /// the arc. Otherwise, or when p2 is null, it is a plain GeomPoint.
            /// </summary>
            private CadGeom getPoint(Point p1, Point? p1tf = null, Point? p2 = null, Point? p2tf = null)
            {
                CadGeometry slcg = control.curSnap.slcg;
                int slidx = control.curSnap.slidx;
                if (p2 != null)
                {
                    if (slcg1st?.Points[slidx1st] is GeomArc
                        && slcg1st == slcg && slidx1st == slidx)
                    {

                    GeomArc ga = slcg1st.Points[slidx] as GeomArc;
                            CadGeom cg = slcg1st.Points[(slidx1st + 1) % slcg1st.Points.Count];
                            Point org;
                            double arcd;
                            // Derives org and arcd from the arc's start, its next vertex (wrapping
                            // to index 0 after the last one) and the stored h. org is used below
                            // as the arc's center.
                            CadCom.getArcParams(ga.Point, cg.Point, ga.h, out org, out arcd);

                            // dst is the distance from org to the chord p1tf–p2tf, measured in
                            // figure coordinates. A NaN or near-zero dst, meaning the chord passes
                            // through the center, falls through to a straight GeomPoint.
                            double dst = CadCom.distLinePoint(p1tf.Value, p2tf.Value, org);
                            if (!double.IsNaN(dst) && !CadCom.almostZero(dst))
                            {
                                GeomArc t = new GeomArc();
                                t.Point = p1;
                                double d1, d2;
                                // d1 and d2 compare where the two picked points lie around the
                                // center, relative to the arc start. Their order, together with
                                // the sign of ga.h, decides whether the new h is arcd+dst,
                                // arcd-dst or -arcd-dst.
                                d1 = CadCom.prad(ga.Point, org, p1tf.Value);
                                d2 = CadCom.prad(ga.Point, org, p2tf.Value);
                                if (d1 > d2)
                                    t.h = (ga.h < 0) ? (arcd - dst) : (arcd + dst);
                                else
                                    t.h = (ga.h < 0) ? (-arcd - dst) : (arcd - dst);

                                // h was computed in figure units, but the arc vertex sits at the
                                // screen point p1, so h is scaled by M11.
                                t.h *= control.tf.Value.M11;
                                return t;
                            }
                    }
                }
                return new GeomPoint() { Point = p1 };
            }

            /// <summary>
            /// Chooses dircode from orgmouse against the line point[0]→point[1], or through
            /// cornerDir for corner windows. It then draws the symbol with width Kabew2 scaled to
            /// the screen. isAmado, isKousi and isCenter are the values last copied by setProperty.
            /// </summary>
            private void setupTateguShape()
            {
                if (Tategu.isCornerWindow(seq))
                    dircode = Tategu.cornerDir(point, orgmouse);
                else
                    dircode = CadCom.getDirection(point[0].X, point[0].Y, point[1].X, point[1].Y, orgmouse.X, orgmouse.Y);
                double w = control.cad.Figure.Kabew2 * control.tf.Value.M11;
                this.tateguShape.Data = Tategu.getGeometry(w, point, dircode, seq, control.tf, isAmado, isKousi, isCenter);
                this.tateguShape.Visibility = Visibility.Visible;
            }

            /// <summary>
            /// Screen positions and stroke widths depend on the zoom, so the preview is rebuilt
            /// after the base class handles the change.
            /// </summary>
            public override void scaleChanged()
            {
                base.scaleChanged();
                this.updateRubbers();
            }
            /// <summary>
            /// 位置入力の結果を受けとって入力状態を進める
            /// </summary>
            /// <param name="status"></param>
            public override void result(OpStatus status, BaseOp op)
            {
                // Only OK and Back change the state; any other status just refreshes the preview.
                // OK in POINT0 stores the start point, and OK in POINT1 accepts the end point.
                if (status == OpStatus.OK)
                {
                    switch (state)
                    {
                        case STATE_INPUT_POINT0:
                            // point[1] is set to the same value, so the end-point preview starts
                            // with a defined, zero-length segment until the mouse moves.
                            this.point[0] = this.point[1] = ((LocationSubOp)op).Point;
                            this.state = STATE_INPUT_POINT1;
                            // 柱肌スナップ
                            control.SnapWallEp(((LocationSubOp)op));
                            break;
                        case STATE_INPUT_POINT1:
                            {
                                Point p = ((LocationSubOp)op).Point;
                                // A second click within 1.0 figure unit of the start is ignored.
                                // The state stays at POINT1 and only the snap target is refreshed,
                                // so no zero-length tategu is produced.
                                if (CadCom.dist(p, this.point[0]) < 1.0)
                                {
                                    // 柱肌スナップ
                                    control.SnapWallEp(((LocationSubOp)op));
                                    break;
                                }
                                // point[2] gets the same point, so the corner stage starts with a
                                // zero-length second leg and the sign stage has a valid third
                                // entry.
                                this.point[1] = this.point[2] = p;
                                // Corner windows need one more click for the corner leg; every
                                // other tategu goes straight to choosing the opening direction.
                                this.state = Tategu.isCornerWindow(seq) ? STATE_INPUT_CORNER : STATE_INPUT_SIGN;
                                break;
                            }
                    }
                }
                else if (status == OpStatus.Back)
                {
                    switch (state)
                    {
                        case STATE_INPUT_POINT1:
                            // Back from the end-point stage returns to start-point input and
                            // switches the snapping from SnapWallEp back to SnapWall.
                            this.state = STATE_INPUT_POINT0;
                            // 柱肌スナップ
                            control.SnapWall();
                            break;
                    }
                }
                // This runs for every status, so the guide text and overlays always match the new
                // state.
                this.updateRubbers();
            }

            /// <summary>
            /// ビューモデルから建具の属性を取得
            /// </summary>
            void setProperty()
            {

                // With no view model, every property field keeps its previous value.
                if (vm == null)
                    return;
                // name, groupName and seq change only when a tategu is selected; the check flags
                // below are copied either way. groupName is found by casting vm.TateguType to an
                // index into TateguGroupLists.
                if (vm.SelectedTateguList != null)
                {
                    name = vm.SelectedTateguList.Tategu_name;
                    groupName = vm.TateguGroupLists[(int)vm.TateguType].Group_name;
                    seq = Tategu.getSeq(vm);
                }
                isAmado = vm.IsCheckedAmado;
                isKousi = vm.IsCheckedKousi;
                isCenter = vm.IsCheckedCenter;
                isFrame = vm.IsCheckedWall;
                isUpside = vm.IsCheckedDashLine;
            }
            /// <summary>
            /// 処理の終了
            /// </summary>
            public override void finish(OpStatus status)
            {
                isMouseOnLine = false;
                base.finish(status);
            }
        }
        #endregion

        /// <summary>
        /// 建具再配置の操作
        /// </summary>
        private class TateguRelocateOp : BaseOp
        {
            /// <summary>
            /// The operation starts directly in STATE_INPUT_SIGN (3). While it stays there,
            /// mouseMove writes the mouse position into point[3], so the tategu's own points 0–2
            /// are never overwritten while the user picks a side.
            /// </summary>
            int state = TateguOp.STATE_INPUT_SIGN;
            Point[] point = new Point[4];
            int dircode;

            Path tateguShape = new Path()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 2,
                Visibility = Visibility.Hidden
            };

            CadTategu tategu;

            public override string Name { get { return "建具変更"; } }

            /// <summary>
            /// Copies the tategu's vertices into point. A two-point tategu gets its end point
            /// duplicated into point[2], so code that reads three points finds a defined value. The
            /// tategu is hidden and the view redrawn, so only the blue preview shows until finish
            /// makes the tategu visible again.
            /// </summary>
            public TateguRelocateOp(CadView control, CadTategu ct) : base(control)
            {
                CadGeometry cg = ct.getCadGeometry();
                for (int i = 0; i < cg.Points.Count; i++)
                {
                    this.point[i] = cg.Points[i].Point;
                }
                if (2 == cg.Points.Count)
                {
                    this.point[2] = cg.Points[1].Point;
                }

                this.tategu = ct;
                this.tategu.visible = false;
                this.changeView(control);
                control.redraw();
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                // The preview path is added to the canvas after the base view setup.
                control.canvas.Children.Add(this.tateguShape);
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();

                // The click position becomes point[3]. If storeData accepts it, the state drops to
                // STATE_INPUT_POINT0, which only hides the preview until the button is released.
                this.point[3] = this.orgmouse;
                if (this.storeData())
                {
                    this.state = TateguOp.STATE_INPUT_POINT0;
                }
                this.updateRubbers();
            }

            public override void leftButtonUp()
            {
                base.leftButtonUp();

                // The command uses the dircode last computed by setupTateguShape during mouse
                // moves and is then run against the figure.
                CadRelocateTateguCommand ce = new CadRelocateTateguCommand(control.cad.Figure, tategu, dircode);
                ce.invoke();

                control.redraw();
                this.finish(OpStatus.OK);
            }

            /// <summary>
            /// Restores the tategu's visibility for every status, OK or Cancel, and redraws.
            /// </summary>
            public override void finish(OpStatus status)
            {
                base.finish(status);
                this.tategu.visible = true;
                control.redraw();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                this.point[this.state] = this.orgmouse;
                this.updateRubbers();
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // A right click cancels the operation, and finish still makes the hidden tategu
                // visible again.
                finish(OpStatus.Cancel);
                control.CurOp.contextMenuHandled = true;   // CadViewから呼ばれたルートならここでメニューを非表示にする
            }

            public void updateRubbers()
            {
                // Only the two states this operation uses are handled. POINT0, reached after a
                // click, hides the shape, and SIGN redraws it for the current mouse side.
                switch (this.state)
            {
                    case TateguOp.STATE_INPUT_POINT0:
                        this.tateguShape.Visibility = Visibility.Hidden;
                        break;
                case TateguOp.STATE_INPUT_SIGN:
                        this.Guide("左クリック：方向入力し確定");
                        this.setupTateguShape();
                    break;
            }
        }

            private void setupTateguShape()
            {
                // Uses the same direction logic as TateguOp.setupTateguShape, but the id and the
                // amado, kousi and center flags come from the existing CadTategu rather than the
                // view model.
                if (Tategu.isCornerWindow(tategu.tateguId))
                    dircode = Tategu.cornerDir(point, orgmouse);
                else
                    dircode = CadCom.getDirection(point[0].X, point[0].Y, point[1].X, point[1].Y, orgmouse.X, orgmouse.Y);
                double w = control.cad.Figure.Kabew2 * control.tf.Value.M11;
                this.tateguShape.Data = Tategu.getGeometry(w, point, dircode, tategu.tateguId, control.tf, tategu.isAmado, tategu.isKousi, tategu.isCenter);
                this.tateguShape.Visibility = Visibility.Visible;
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                this.updateRubbers();
            }
        }

        /// <summary>
        /// 備品の入力操作
        /// </summary>
        internal class BihinOp : BaseOp
        {
            /// <summary>
            /// The states mean: 0 waits for a figure from the panel, 1 waits for the anchor click,
            /// and 2 follows the mouse to set the angle and waits for the confirming click.
            /// </summary>
            public const int STATE_MODEL_SELECT = 0;
            public const int STATE_INPUT_POINT0 = 1;
            public const int STATE_INPUT_POINT1 = 2;
            protected int state;

            /// <summary>
            /// figCanvas holds the blue preview. The canvas itself is positioned at the anchor and
            /// rotated as a whole through LayoutTransform, while its children are already scaled to
            /// the screen.
            /// </summary>
            Canvas figCanvas = new Canvas();
            System.Windows.Point[] points = new Point[2];
            string bihinName;
            /// <summary>
            /// angle is in radians; CanvasView converts it to degrees for WPF.
            /// </summary>
            protected double angle;

            /// <summary>
            /// pivod marks the anchor, and angleLine runs from the anchor to the mouse. Both are
            /// shown only in STATE_INPUT_POINT1.
            /// </summary>
            Ellipse pivod = new Ellipse()
            {
                StrokeThickness = 4,
                Stroke = Brushes.Blue
            };
            Line angleLine = new Line()
            {
                StrokeThickness = 2,
                Stroke=Brushes.Blue
            };
            /// <summary>
            /// This is the loaded figure to place. null means nothing has been chosen yet, and a
            /// left click then resets the state to STATE_MODEL_SELECT.
            /// </summary>
            protected CadFigure cadBihin;

            CadElement.PosType pos;
            string path;
            string opName;
            double setWidth;
            double setHeight;
            /// <summary>
            /// rect is the loaded figure's own bound in its native units. Dividing setWidth and
            /// setHeight by its size gives the preview scale.
            /// </summary>
            Rect rect;
            IxbeZo.ViewModels.ViewModelBase vm;
            CadBihin.bihinGroup group;
            /// <summary>
            /// Holds the imt.M11 last used to build the preview. It starts at 0, so the first
            /// scaleChanged always rebuilds.
            /// </summary>
            double mag = 0;
            public override string Name { get { return opName; } }

            /// <summary>
            /// 置く大きさ（左右反転中は幅、上下反転中は高さが負）
            /// </summary>
            public double Width { get { return setWidth; } }
            public double Height { get { return setHeight; } }

            /// <summary>
            /// The anchor starts at left_top. The size-change event is subscribed here, and the
            /// pivot and angle line are added to the canvas hidden.
            /// </summary>
            public BihinOp(CadView control, string name, CadBihin.bihinGroup group, IxbeZo.ViewModels.ViewModelBase vm) : base(control)
            {
                this.pos = CadElement.PosType.left_top;
                this.opName = name;
                this.vm = vm;
                this.group = group;
                changeView(control);
                this.isFreeGrid = false;    // グリッドにも吸着

                control.bihinSizeChanged += InputtingsizeChange;
                control.canvas.Children.Add(pivod);
                control.canvas.Children.Add(angleLine);
                pivod.Visibility = System.Windows.Visibility.Hidden;
                angleLine.Visibility = System.Windows.Visibility.Hidden;
            }

            /// <summary>
            /// Takes the new size but keeps the old sign. For example, setWidth -600 with a new
            /// width of 800 becomes -800; the preview is then rebuilt and repositioned.
            /// </summary>
            private void InputtingsizeChange(int width, int height)
            {
                // 左右反転は幅、上下反転は高さの符号なので残す
                setWidth = setWidth < 0 ? -width : width;
                setHeight = setHeight < 0 ? -height : height;
                makeFigOnCanvas();
                CanvasView();
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                control.canvas.Children.Add(this.figCanvas);
                this.CanvasView();
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();

                // Without a loaded figure a click does nothing except force the select state.
                if (cadBihin == null)
                {
                    this.state = STATE_MODEL_SELECT;
                    return;
                }

                switch (state)
                {
                    case STATE_INPUT_POINT0:
                        // The first click fixes the anchor. The preview is rebuilt because in
                        // STATE_INPUT_POINT1 it is offset through bihinOffset.
                        this.points[0] = this.points[1] = this.Mouse;
                        this.state = STATE_INPUT_POINT1;
                        this.makeFigOnCanvas();
                        this.CanvasView();
                        break;
                    case STATE_INPUT_POINT1:
                        // The second click places the item at the anchor with the current signed
                        // size and angle, and the command adds it to the figure.
                        CadBihin g = new CadBihin();
                        g.location = points[0];
                        g.Width = this.setWidth;
                        g.Height = this.setHeight;
                        g.angle = angle;
                        g.name = this.bihinName;
                        g.figure = this.cadBihin;
                        g.posType = this.pos;
                        g.relativePath = this.path;
                        g.group = this.group;

                        CadCommandElement ce = new CadView.InputCadElement(this.Name, control.cad.Figure, g);
                        ce.invoke();

                        // After placing, the operation returns to STATE_MODEL_SELECT and clears
                        // the preview. cadBihin stays loaded, but placing another item needs a new
                        // newBihin call, because clicks in state 0 do nothing.
                        angle = 0;
                        this.state = STATE_MODEL_SELECT;

                        // ビューモデル通知
                        vm?.inputCompleted?.Invoke(vm);

                        figCanvas.Children.Clear();
                        this.CanvasView();
                        break;
                }
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // Only the angle stage steps back (2→1), resetting the angle and rebuilding the
                // unrotated preview. In the other states a right click changes nothing.
                if (this.state >= STATE_INPUT_POINT1)
                {
                    this.state--;
                    angle = 0;
                    this.makeFigOnCanvas();
                }
                this.CanvasView();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                // In STATE_INPUT_POINT1 CanvasView also recomputes angle, so moving the mouse is
                // what rotates the item.
                this.CanvasView();
                switch (state)
                {
                    case STATE_MODEL_SELECT:
                        this.Guide("左のパネルから備品を選択");
                        break;
                    case STATE_INPUT_POINT0:
                        this.Guide("左クリック：始点の入力");
                        break;
                    case STATE_INPUT_POINT1:
                        this.Guide("左クリック：終点の入力 右クリック：始点入力に戻る");
                        break;
                }
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                // The children are rebuilt only when the zoom factor changed, since their points
                // embed control.tf's scale. The position is updated every time.
                if (control.imt.M11 != this.mag) // 倍率が変わったら描き直し
                {
                    this.makeFigOnCanvas();
                    this.mag = control.imt.M11;
                }
                this.CanvasView();
            }

            /// <summary>
            /// Positions and rotates figCanvas for the current state. In the angle stage it also
            /// draws the pivot and guide line and derives angle from the mouse direction.
            /// </summary>
            private void CanvasView()
            {
                if (this.state == STATE_INPUT_POINT0)
                {
                    pivod.Visibility = System.Windows.Visibility.Hidden;
                    angleLine.Visibility = System.Windows.Visibility.Hidden;
                    if (control.tf != null)
                    {
                    // In STATE_INPUT_POINT0 the anchor is not fixed yet, so the preview follows
                    // the mouse.
                    Point p = control.tf.Transform((this.state == STATE_INPUT_POINT0) ? this.Mouse : this.points[0]);
                        Canvas.SetLeft(this.figCanvas, p.X);
                        Canvas.SetTop(this.figCanvas, p.Y);

                        RotateTransform rt = new RotateTransform();
                        // Converts radians to degrees; for example, an angle of π/2 gives 90.
                        rt.Angle = (angle * 180) / Math.PI;
                        this.figCanvas.LayoutTransform = rt;
                    }
                }
                else if (this.state == STATE_INPUT_POINT1)
                {
                    pivod.Visibility = Visibility.Visible;
                    angleLine.Visibility = Visibility.Visible;
                    Point p = control.tf.Transform(this.Mouse);
                    Point org = control.tf.Transform(this.points[0]);
                    Canvas.SetLeft(pivod, org.X - 2);
                    Canvas.SetTop(pivod, org.Y - 2);
                    angleLine.X1 = org.X;
                    angleLine.Y1 = org.Y;
                    angleLine.X2 = p.X;
                    angleLine.Y2 = p.Y;
                    // From here on figCanvas stays at the anchor, and only its rotation follows
                    // the mouse.
                    Canvas.SetLeft(this.figCanvas, org.X);
                    Canvas.SetTop(this.figCanvas, org.Y);

                    RotateTransform rt = new RotateTransform();
                    rt.Angle = (angle * 180) / Math.PI;
                    this.figCanvas.LayoutTransform = rt;

                    // v is the direction from the anchor to the mouse in figure coordinates, and
                    // Atan2 gives its angle. With the mouse straight to the right of the anchor, a
                    // is 0.
                    System.Windows.Vector v = new System.Windows.Vector(Mouse.X - points[0].X, Mouse.Y - points[0].Y);
                    v.Normalize();
                    if (v.Length > 0)
                    {

                        double a = Math.Atan2(v.Y, v.X);
                        if (a != this.angle)
                        {
                            // π is added in two cases: the anchor has no top flag and the width is
                            // negative, or the anchor is right_top and the width is not negative.
                            // For right_top the shape extends to the left of the anchor, so with
                            // the mouse to the right (a = 0) angle becomes π and the shape turns
                            // toward the mouse.
                            if(((this.pos & (CadElement.PosType.left_top | CadElement.PosType.center_top | CadElement.PosType.right_top)) == 0) && (setWidth < 0)
                                || ((this.pos & CadElement.PosType.right_top) == CadElement.PosType.right_top && setWidth >= 0)) {
                                angle = a + Math.PI;
                            }
                            else
                            {
                                angle = a;
                            }
                        }
                    }
                }
                else
                {
                    pivod.Visibility = Visibility.Hidden;
                    angleLine.Visibility = Visibility.Hidden;
                }
            }

            /// <summary>
            /// Rebuilds the preview as Polygon and Polyline children of figCanvas, in screen units
            /// relative to the anchor at figCanvas's origin. Nothing is drawn in STATE_MODEL_SELECT
            /// or without a figure.
            /// </summary>
            private void makeFigOnCanvas()
            {
                this.figCanvas.Children.Clear();
                if (this.state == STATE_MODEL_SELECT)
                {
                    return;
                }
                if (cadBihin == null)
                {
                    return;
                }

                Point org = new Point(0, 0);
                // In the angle stage the offset from getOffp(pos), adjusted by the figure's
                // bihinOffset for points[0] and angle, shifts the preview. In STATE_INPUT_POINT0
                // there is no shift.
                if (state == STATE_INPUT_POINT1)
                {
                    org = CadBihin.getOffp(pos);
                    org = control.cad.Figure.bihinOffset(this.points[0], angle, org);
                }

                double offx = 0;
                double offy = 0;
                // offx and offy move the chosen anchor of the native bound to the origin. For
                // example, center_center on a 600×400 bound gives 300 and 200, while left_top
                // needs no offset.
                switch (this.pos)
                {
                    case CadElement.PosType.left_top:
                        break;
                    case CadElement.PosType.left_center:
                        offy = this.rect.Height / 2;
                        break;
                    case CadElement.PosType.left_bottom:
                        offy = this.rect.Height;
                        break;
                    case CadElement.PosType.center_top:
                        offx = this.rect.Width / 2;
                        break;
                    case CadElement.PosType.center_center:
                        offx = this.rect.Width / 2;
                        offy = this.rect.Height / 2;
                        break;
                    case CadElement.PosType.center_bottom:
                        offx = this.rect.Width / 2;
                        offy = this.rect.Height;
                        break;
                    case CadElement.PosType.right_top:
                        offx = this.rect.Width;
                        break;
                    case CadElement.PosType.right_center:
                        offx = this.rect.Width;
                        offy = this.rect.Height / 2;
                        break;
                    case CadElement.PosType.right_bottom:
                        offx = this.rect.Width;
                        offy = this.rect.Height;
                        break;
                }

                Matrix mat = new Matrix();
                // mag1 and mag2 scale the native bound to the placed size, so setWidth 1200 on a
                // 600-wide bound gives 2. A negative size mirrors that axis. org is divided by the
                // scale so that, after scaling, it shifts the shape by org in placed units.
                double mag1 = this.setWidth / this.rect.Width;
                double mag2 = this.setHeight / this.rect.Height;
                mat.Translate(-this.rect.X - org.X / mag1 - offx, -this.rect.Y - org.Y / mag2 - offy);
                // Matrix.Translate and Scale append to the matrix, so points are shifted first,
                // then scaled to the placed size, then scaled to the screen by control.tf's
                // M11/M22.
                mat.Scale(mag1, mag2);
                if (control.tf != null)
                {
                    mat.Scale(control.tf.Value.M11, control.tf.Value.M22);
                }
                Transform trans = new MatrixTransform(mat);
                // Only CadLine elements are drawn, and every chain in a line's NextGeometry list
                // becomes a separate shape.
                CadFigure.allDrawableItems(this.cadBihin, delegate (CadElement ce)
                {
                    if (ce is CadLine)
                    {
                        CadLine a = (CadLine)ce;
                        for (CadGeometry g = a.geo; g != null; g = g.NextGeometry)
                        {
                            if (g.Points.Count < 100)//Polylineの制限
                            {
                                PointCollection ps = new PointCollection();
                                foreach (CadGeom c in g.Points)
                                {
                                    Point p = c.Point;
                                    ps.Add(trans.Transform(p));
                                }
                                // The loop flag of the line's first geometry decides between a
                                // closed Polygon and an open Polyline for every chain of that
                                // line.
                                if (a.geo.loop)
                                {
                                    Polygon pl = new Polygon();
                                    pl.Stroke = Brushes.Blue;
                                    pl.StrokeThickness = 1;
                                    pl.StrokeLineJoin = PenLineJoin.Round;
                                    pl.Points = ps;
                                    this.figCanvas.Children.Add(pl);
                                }
                                else
                                {
                                    Polyline pl = new Polyline();
                                    pl.Stroke = Brushes.Blue;
                                    pl.StrokeThickness = 1;
                                    pl.StrokeLineJoin = PenLineJoin.Round;
                                    pl.Points = ps;
                                    this.figCanvas.Children.Add(pl);
                                }
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Loads the figure by file extension, ignoring case: .esp through CadESP and .fig
            /// through CadFigure.Load. Any other extension leaves cadBihin as it was. The state is
            /// set to STATE_INPUT_POINT0 first, then the item is sized.
            /// </summary>
            public virtual void newBihin(string path)
            {
                this.state = BihinOp.STATE_INPUT_POINT0;
                switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".esp":
                        CadESP cesp = new CadESP();
                        cesp.LoadESP(path);
                        this.cadBihin = cesp.getCadFig();
                        break;
                    case ".fig":
                        this.cadBihin = CadFigure.Load(path);
                        break;
                }
                if (this.cadBihin != null)
                {
                    this.rect = this.cadBihin.getBound();
                    // A width or height below 1.0, whether unset zero or negative, falls back to
                    // the figure's own bound. For example, setWidth 0 on a 600-wide figure gives
                    // 600.
                    double fWidth = setWidth < 1.0 ? rect.Width : setWidth;
                    double fHeight = setHeight < 1.0 ? rect.Height : setHeight;
                    // With horizontal flip on, the width is stored negative, and with vertical
                    // flip the height, which mirrors the preview and the placed item.
                    if (control.mainVM.curBPCon != null) setWidth = control.mainVM.curBPCon.FlipHorizontal ? -fWidth : fWidth;
                    else setWidth = fWidth;
                    // When curBPCon is null the comparison is false, so the height stays positive.
                    setHeight = control.mainVM.curBPCon?.FlipVertical == true ? -fHeight : fHeight;
                    angle = 0;
                    makeFigOnCanvas();
                    CanvasView();
                    bihinName = System.IO.Path.GetFileNameWithoutExtension(path);
                    // A path under the data directory is stored relative to it; any other path
                    // leaves this.path at its previous value.
                    if (path.StartsWith(CommonUtils.GetDataDirectoryPath()))
                    {
                        this.path = path.Replace(CommonUtils.GetDataDirectoryPath() + System.IO.Path.DirectorySeparatorChar, "");
                    }
                    angle = 0;
                    pivod.Visibility = Visibility.Hidden;
                    angleLine.Visibility = Visibility.Hidden;
                }
            }

            /// <summary>
            /// Sets the anchor and size before loading. For example, a width of 900 stays 900, or
            /// becomes -900 when horizontal flip is on.
            /// </summary>
            public void newBihin(string path, CadElement.PosType pos, double width, double height)
            {
                this.pos = pos;
                this.setWidth = width;
                this.setHeight = height;
                newBihin(path);
            }
        }

        /// <summary>
        /// Places the loaded figure, centered, on each left click at its native size. The state
        /// stays 0, so every click adds another item.
        /// </summary>
        internal class HasiraOp : BaseOp
        {

            protected int state;

            System.Windows.Point point;
            string bihinName;
            protected double angle;

            protected CadFigure cadBihin;
            IxbeZo.ViewModels.KabeHasiraUserControlViewModel ucVM;
            public override string Name { get { return "柱入力"; } }
            readonly Path shape = new Path()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 2,
                Visibility = Visibility.Hidden
            };

            public HasiraOp(CadView control, IxbeZo.ViewModels.ViewModelBase vm) : base(control)
            {
                control.canvas.Children.Add(this.shape);
                // The view model is cast here, so passing any other ViewModelBase type throws
                // InvalidCastException.
                this.ucVM = (IxbeZo.ViewModels.KabeHasiraUserControlViewModel)vm;
            }

            public override void leftButtonDown()
        {
            base.leftButtonDown();
                if (cadBihin == null)
                {
                    return;
                }
                             
                if (this.state == 0)
                {
                    this.point = this.Mouse;
                    // The item goes on the Ceilling layer for both drawing and selection. It uses
                    // the figure's bound as its size and center_center as its anchor, so location
                    // is the item's center.
                    CadBihin g = new CadBihin();
                    Rect r = cadBihin.getBound();
                    g.drawLayer = CadFigure.Layer.Ceilling;
                    g.selectLayer = g.drawLayer;
                g.location = this.point;
                g.Width = r.Width;
                    g.Height = r.Height;
                    g.angle = this.angle;
                    g.name = this.bihinName;
                g.figure = this.cadBihin;
                g.posType = CadElement.PosType.center_center;
                // 備品と同じくデータフォルダからの相対パス（柱\…で柱と分かる）
                g.relativePath = this.bihinName.Replace(CommonUtils.GetDataDirectoryPath() + System.IO.Path.DirectorySeparatorChar, "");
                g.kabeoff = false;
                g.tag = ucVM.InputType.ToString();

                CadCommandElement ce = new InputHasiraCommand(this.Name, control.cad.Figure, g);
                    ce.invoke();
            }
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                if (cadBihin == null)
                {
                    return;
                }
                // The preview shape follows the mouse only after a figure has been loaded.
                if (this.state == 0)
                {
                    this.point = this.Mouse;
                    shape.Data = this.getGeometry();
                    shape.Visibility = Visibility.Visible;
                }
            }



            /// <summary>
            /// GUI備品入力と同様
            /// </summary>
            /// <param name="path"></param>
            public void newBihin(string path)
            {
                // Unlike BihinOp.newBihin, this loads the file with CadFigure.Load whatever its
                // extension and keeps the full path in bihinName.
                this.state = 0;
                this.angle = 0;
                this.bihinName = path;
                this.cadBihin = CadFigure.Load(path);
            }

            /// <summary>
            /// Builds the screen preview. The matrix moves the bound's center to the origin,
            /// rotates by angle, scales to the screen and moves to the mouse's screen point. For
            /// example, a bound at (100,100) sized 200×100 is first shifted by (-200,-150).
            /// </summary>
            public Geometry getGeometry()
            {
                if (cadBihin == null)
                {
                    return null;
                }
                Point p = new Point(0, 0);
                Rect r = cadBihin.getBound();
                double xw = r.Width / 2;
                double yw = r.Height / 2;
                Matrix mat = new Matrix();
                mat.Translate(-r.X - p.X - xw, -r.Y - p.Y - yw);
                mat.Rotate((angle * 180) / Math.PI);
                if (control.tf != null)
                {
                    mat.Scale(control.tf.Value.M11, control.tf.Value.M22);
                }
                Point start = control.tf.Transform(this.point);
                mat.Translate(start.X, start.Y);

                GeometryGroup gg = new GeometryGroup();
                // Only ICadDrawable items are included, and their geometries share one transform
                // through the PathGeometry.
                foreach (CadElement ce in cadBihin.items)
                {
                    if (ce is ICadDrawable)
                    {
                        Geometry g = ce.getGeometry();
                        gg.Children.Add(g);
                    }
                }
                PathGeometry pg = new PathGeometry();
                pg.AddGeometry(gg);
                pg.Transform = new MatrixTransform(mat);
                return pg;
            }
        }

        /// <summary>
        /// Two-point wall input built on BaseLineOp; storeData turns the two picked points into a
        /// straight segment.
        /// </summary>
        internal class KabeOp : BaseLineOp
        {
            public override string Name { get { return "壁入力"; } }
            IxbeZo.ViewModels.KabeHasiraUserControlViewModel vm;

            public KabeOp(CadView control, IxbeZo.ViewModels.KabeHasiraUserControlViewModel vm) : base(control) { this.vm = vm; this.changeView(control); }

            public override bool storeData()
            {
                // Points closer than 1.0 by CadCom.dist2 are rejected: false is returned and
                // nothing is added.
                if (CadCom.dist2(this.point[0], this.point[1]) < 1.0)
                {
                    return false;
                }
                CadGeometry g = new CadGeometry();
                GeomPoint[] gp = new GeomPoint[2];
                gp[0] = new GeomPoint();
                gp[0].Point = this.point[0];
                gp[1] = new GeomPoint();
                gp[1].Point = this.point[1];
                g.Add(gp[0]);
                g.Add(gp[1]);
                // newKabe receives the two-vertex geometry together with the view model.
                this.newKabe(g, vm);
                return true;
            }
        }

        /// <summary>
        /// 矩形で壁を入力する操作。
        /// </summary>
        internal partial class KabeRectOp : BaseRectOp
        {
            public override string Name { get { return "壁矩形入力"; } }

            /// <summary>
            /// xlen and ylen share one style, one label per axis. The white background at alpha 128
            /// of 255 leaves the drawing faintly visible behind the text.
            /// </summary>
            Label xlen = new Label()
            {
                FontSize = 16,
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255))
            };
            Label ylen = new Label()
            {
                FontSize = 16,
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255))
            };
            IxbeZo.ViewModels.KabeHasiraUserControlViewModel vm;
            /// <summary>
            /// Keeps the view model and sets up the view through changeView as soon as the
            /// operation is constructed.
            /// </summary>
            public KabeRectOp(CadView control, IxbeZo.ViewModels.KabeHasiraUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
                this.changeView(control);
            }
        }
    }
}

/*
 * Turns mouse input into CAD edits and snapped positions for CadView: a fillet arc preview, an
 * operation that splits a room along a clicked polyline, small command objects that run a delegate
 * or paste items, and several snap strategies. Each snap's mouse handlers map the canvas position
 * through the inverse of tf into mouse. When control.CurOp.isMouseOnLine is set, they also use
 * SelectLine to find the nearest wall edge and the closest point on it. They then write
 * control.CurOp.orgmouse and Mouse, and usually LineMouse. SnapDivide and SnapRelative draw marker
 * ellipses on the canvas and hand off to nextSnap when they have no point, while SnapGrid lets
 * relativeSnap answer first. ControlOp subclasses tag operation groups with an id and limit which
 * BaseOp types may run in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.VisualBasic;
using IxbeZo.Data.Storage;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Resources;
using Microsoft.Win32;

#nullable enable

namespace IxbeZo.CadLib
{
    /// <summary>
    /// Interaction logic for CadView.xaml
    /// </summary>
    public partial class CadView : System.Windows.Controls.UserControl
    {
        #region 角まるめ実行処理クラス
        private partial class FilletOp : BaseOp
        {
            /// <summary>
            /// Builds the fillet preview. po[0..2] plus the snapped mouse position are mapped
            /// through tf before CadCom.filletPoint runs, so the arc ends and the radius rd are in
            /// canvas units. The result is an open arc from pt[0] to pt[1], or null when
            /// filletPoint fails.
            /// </summary>
            private Geometry getGeometry()
            {
                var p = new Point[] { po[0], po[1], po[2], Mouse };
                // isFree is false here, so the active snap's rounding always applies to candidate
                // fillet positions, and the snapped result is kept in mp.
                mp = CadCom.filletPosition(p[0], p[1], p[2], p[3],
                    p1 => control.curSnap.snap(false, p1));
                // The snapped mp replaces the raw mouse point, so the preview matches the position
                // the operation holds.
                p[3] = mp;
                for (int i = 0; i < p.Length; i++)
                {
                    // Snapping happens before this mapping, so the snap callback sees
                    // untransformed points while rd and the arc geometry end up in canvas units.
                    p[i] = control.tf.Transform(p[i]);
                }

                // Two slots receive the arc start and end from filletPoint's out parameters.
                var pt = new Point[2];
                if (CadCom.filletPoint(p[0], p[1], p[2], p[3], out pt[0], out pt[1],
                    out double rd, out double dir))
                {
                    var sg = new StreamGeometry();
                    using (var sgc = sg.Open())
                    {
                        // The sign of dir chooses the sweep: a negative dir draws clockwise, zero
                        // or positive draws counterclockwise.
                        SweepDirection sdir = dir < 0.0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                        bool largearc = false;
                        // The figure is neither filled nor closed, so only the arc stroke is
                        // drawn.
                        sgc.BeginFigure(pt[0], false, false);
                        // A circular arc with radius rd. largearc false makes WPF take the shorter
                        // of the two possible arcs between the end points.
                        sgc.ArcTo(pt[1], new Size(rd, rd), 0.0, largearc, sdir, true, false);
                    }
                    return sg;
                }
                // A null result clears rubberArc's Data in scaleChanged, so no arc shows when no
                // fillet can be formed.
                return null;
            }

            /// <summary>
            /// Right-click cancels the fillet. contextMenuHandled is set after finish returns, so
            /// it goes to whatever control.CurOp is at that moment.
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                finish(CadView.OpStatus.Cancel);
                control.CurOp!.contextMenuHandled = true;
            }

            /// <summary>
            /// The preview depends on tf through the mapped points and rd, so any scale change
            /// rebuilds it.
            /// </summary>
            public override void scaleChanged()
            {
                base.scaleChanged();
                rubberArc.Data = getGeometry();
            }

            #region 角まるめコマンドクラス
            /// <summary>
            /// A CadTransformCommand labelled "角まるめ" whose execution only runs the delegate given
            /// at construction.
            /// </summary>
            private class FilletCommand : CadTransformCommand
            {
                private Action action;

                public FilletCommand(CadFigure fig, Action action)
                    : base("角まるめ", fig)
                {
                    this.action = action;
                }

                public override void execCommand()
                {
                    action.Invoke();
                }
            }
            #endregion
        }
        #endregion
        #region 部屋分割実行処理クラス
        /// <summary>
        /// Splits a room by collecting a polyline that starts and ends on the room's floor walls.
        /// Intermediate points may lie inside the floor. The final wall click runs a
        /// RoomDividCommand, and the operation finishes only if that command reports it executed.
        /// </summary>
        public class DivideRoomOp : BaseOp
        {
            public override string Name => "部屋分割";
            /// <summary>
            /// The room being split. Its floor geometry is used for every wall and inside test.
            /// </summary>
            private CadRoom room;
            /// <summary>
            /// Canvas copies of points plus a trailing live mouse point. rubberLine.Points holds
            /// this same collection, so edits here show up without reassigning it.
            /// </summary>
            private PointCollection linePoints = new PointCollection();
            protected Polyline rubberLine = new Polyline
            {
                Stroke = Brushes.Blue,
                StrokeDashArray = new DoubleCollection { 3, 1 },
                StrokeThickness = 3.0,
                Visibility = Visibility.Hidden
            };

            /// <summary>
            /// Clicked points in the same coordinates as Mouse, before any tf mapping.
            /// </summary>
            private List<Point> points = new List<Point>();

            /// <summary>
            /// Kept equal to points.Count by every method here. 0 means the start point is still
            /// awaited.
            /// </summary>
            private int state;

            /// <summary>
            /// changeView does the canvas setup and resets the input state.
            /// </summary>
            public DivideRoomOp(CadView control, CadRoom cr) : base(control)
            {
                room = cr;
                changeView(control);
            }

            /// <summary>
            /// Adds rubberLine to the given control's canvas and clears any collected points, so
            /// input restarts after a view change.
            /// </summary>
            public override void changeView(CadView control)
            {
                base.changeView(control);
                showMarkers();
                rubberLine.Points = linePoints;
                control.canvas.Children.Add(rubberLine);
                state = 0;
                points.Clear();
            }

            /// <summary>
            /// Tests whether po lies within 100.0 of a floor edge, using nearIndex. On a hit, po is
            /// replaced by ls.onPoint for that edge. On a miss, po is left as it was.
            /// </summary>
            private bool onWall(ref Point po)
            {
                CadGeometry ls = room.getFloor().getCadGeometry();
                double minDistance = 100.0;
                int idx = ls.nearIndex(po, minDistance);
                if (idx >= 0)
                {
                    po = ls.onPoint(idx, po);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                // The start must lie on a wall. A click elsewhere records nothing, but updateLines
                // still refreshes the guide text.
                if (state == 0)
                {
                    var p = Mouse;
                    if (onWall(ref p))
                    {
                        points.Add(p);
                        state++;
                    }
                    updateLines();
                }
                else
                {
                    Point p = Mouse;
                    // A click on the same spot as the last point is ignored.
                    bool flg = CadCom.almostEqu(points[state - 1], p);
                    if (!flg)
                    {
                        Point p1 = points[state - 1];
                        // Checks the new segment from points[state-1] to p against each earlier
                        // segment except the last one, which shares the end point p1. For example,
                        // with state 4 it tests segments 0–1 and 1–2 and skips 2–3.
                        for (int i = 0; i < (state - 2); i++)
                        {
                            Point p2 = points[i];
                            Point p3 = points[i + 1];
                            Point cp = default(Point);
                            if (CadCom.crossPoint(p2, p3, p1, p, ref cp))
                            {
                                // A crossing inside both spans rejects the click unless it falls
                                // exactly on the new point p.
                                if (CadCom.isOnlineSpan(cp, p2, p3) && CadCom.isOnlineSpan(cp, p1, p) &&
                                    !cp.Equals(p))
                                {
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                    // A click back on the start point adds nothing.
                    if (!CadCom.almostEqu(points[0], p))
                    {
                        var c = room.getFloor().getCadGeometry();
                        // Reaching a wall closes the polyline. The full point list goes to
                        // RoomDividCommand, and if it is not executed the last point is removed so
                        // the user can try another wall point.
                        if (onWall(ref p))
                        {
                            points.Add(p);
                            var cop = new RoomDividCommand("部屋分割", control!.cad!.Figure, control!, room, points);
                            cop.invoke();
                            if (cop.IsExecuted)
                            {
                                control!.Cad!.Figure!.deselect();
                                finish(CadView.OpStatus.OK);
                            }
                            else
                            {
                                points.RemoveAt(points.Count - 1);
                            }
                        }
                        else if (c.isInsidePoint(Mouse, 100.0))
                        {
                            points.Add(Mouse);
                            state++;
                        }
                        updateLines();
                    }
                }
            }

            /// <summary>
            /// Right button release steps back one point, removing the last entry and decrementing
            /// state. With no points, it cancels the operation.
            /// </summary>
            public override void rightButtonUp()
            {
                base.rightButtonUp();
                if (state > 0)
                {
                    state--;
                    points.RemoveAt(state);
                }
                else
                {
                    finish(OpStatus.Cancel);
                }
                updateLines();
            }

            /// <summary>
            /// Moves only the trailing rubber point in place. updateLines appended it at index
            /// state, because linePoints holds state + 1 entries whenever state &gt; 0.
            /// </summary>
            public override void mouseMove()
            {
                base.mouseMove();
                if (state > 0)
                {
                    Point p = control!.tf.Transform(Mouse);
                    linePoints[state] = p;
                }
            }

            /// <summary>
            /// Rebuilds linePoints from points and appends the current mouse point while any point
            /// exists. It also updates the guide text and hides the rubber line before the first
            /// point.
            /// </summary>
            public void updateLines()
            {
                linePoints.Clear();
                foreach (var po in points)
                {
                    var lgp = control!.tf.Transform(po);
                    linePoints.Add(lgp);
                }
                if (state > 0)
                {
                    var p = control!.tf.Transform(Mouse);
                    linePoints.Add(p);
                    Guide("左クリック：次の点入力、右クリック：１点戻る");
                }
                else
                {
                    Guide("左クリック：始点入力");
                }
                rubberLine.Visibility = state == 0 ? Visibility.Hidden : Visibility.Visible;
            }

            /// <summary>
            /// Canvas positions depend on tf, so a scale change rebuilds the whole rubber line.
            /// </summary>
            public override void scaleChanged()
            {
                base.scaleChanged();
                updateLines();
            }
        }
        #endregion
        #region CAD汎用オーダー処理
        /// <summary>
        /// A command whose execution runs the delegate given at construction, under the given
        /// message and figure.
        /// </summary>
        private class CadOrderCommand : CadCommand {
            private Action exec;
            public CadOrderCommand(string message, CadFigure fig, Action exec) : base(message, fig) {
                this.exec = exec;
            }
            public override void execCommand() {
                exec();
            }
        }
        #endregion
        #region CAD汎用追加処理
        /// <summary>
        /// Pastes the copy buffer. Each item in MainWindow.CadCopyData.items is cloned and added to
        /// fig. The clones, not the buffered items, are then moved by mt and marked selected.
        /// </summary>
        internal class CadPasteCommand : CadCommand {
            private Matrix mt;
            public CadPasteCommand(string message, CadFigure fig, Matrix mt) : base(message, fig) {
                this.mt = mt;
            }
            public override void execCommand() {
                var celist = new List<CadElement>();
                MainWindow.CadCopyData.items.ForEach((ce) => {
                    CadElement nce = ce.clone();
                    celist.Add(nce);
                    fig.Add(nce);
                });
                // CadFigure.allDrawableItems applies the callback to the new clones, giving each
                // the paste transform mt and a selected flag.
                CadFigure.allDrawableItems(celist, (ce) => {
                    ce.transform(mt);
                    ce.isSelected = true;
                });
                // The pasted clones become the figure's selection list.
                fig.SelectItems = celist;
            }
        }
        #endregion
        #region CAD汎用間取り画像貼り付け
        /// <summary>
        /// A command that appends a single prepared element to the figure's items when executed.
        /// </summary>
        private class CadAddPlanCommand : CadCommand {
            private CadElement plan;
            public CadAddPlanCommand(string message, CadFigure fig, CadElement plan) : base(message, fig) {
                this.plan = plan;
            }
            public override void execCommand() {
                fig.items!.Add(plan);
            }
        }
        #endregion
        #region CadAssistWorksクラス
        /// <summary>
        /// Pairs a geometry with its bounding rectangle widened by CadDoc.tolerance on every side.
        /// The geometry-only constructor does not set cr.
        /// </summary>
        private class CadGeomWork
        {
            public CadRoom cr;
            public CadGeometry geo;
            public Rect bound;

            public CadGeomWork(CadRoom cr) {
                this.cr = cr;
                geo = cr.getCadGeometry();
                setRect();
            }

            public CadGeomWork(CadGeometry g) {
                geo = g;
                setRect();
            }

            /// <summary>
            /// A bound at (0,0) sized 10×5 with tolerance 1 becomes (-1,-1) sized 12×7.
            /// </summary>
            private void setRect() {
                var rect = geo.getBound();
                bound = new Rect(rect.Left - CadDoc.tolerance, rect.Top - CadDoc.tolerance,
                    rect.Width + 2 * CadDoc.tolerance, rect.Height + 2 * CadDoc.tolerance);
            }

        }
        #endregion
        #region Snap抽象クラス
        /// <summary>
        /// Base for snap strategies. The mouse handlers store the mapped position in mouse. When
        /// the current operation works on lines, they also record the nearest wall edge (slcg,
        /// slidx) and the nearest point on that edge (lineMouse).
        /// </summary>
        public abstract class Snap
        {
            protected CadView            control;
            /// <summary>
            /// The most recent mouse position after mapping through the inverse of tf.
            /// </summary>
            public    Point              mouse;
            public    Point?             lineMouse;              // スナップ有効線上のマウス位置
            public    CadGeometry?       slcg;                   // スナップ有効線を含むCADGeometry
            public    int                slidx;                  // 有効線上の座標位置

            /// <summary>
            /// Returns the snapped form of mouse. The grid and guide snaps return mouse unchanged
            /// when isFree is true.
            /// </summary>
            public abstract Point snap(bool isFree, Point mouse);
            public abstract void init();
            public abstract void term();
            public abstract void scaleChanged();
            public abstract SnapType getSnapType();
            public Snap(CadView control)
            {
                this.control = control;
            }
            /// <summary>
            /// Maps a canvas position through the inverse of tf, so tf.Transform maps the result
            /// back to the canvas.
            /// </summary>
            public Point convMouse(MouseButtonEventArgs e) {
                return control.tf.Inverse.Transform(e.GetPosition(control.canvas));
            }
            public Point convMouse(MouseEventArgs e)
            {
                return control.tf.Inverse.Transform(e.GetPosition(control.canvas));
            }

            /// <summary>
            /// lineMouse is reset first, so a miss in SelectLine leaves it null. The modulo on
            /// slidx + 1 makes the last edge of a list end at point 0.
            /// </summary>
            public virtual void MouseDown(Object sender, MouseButtonEventArgs e)    // マウスボタン押し
            {
                mouse = convMouse(e);
                if (control!.CurOp!.isMouseOnLine)
                {
                    lineMouse = default(Point?);
                    if (SelectLine(mouse, out slcg, out slidx))
                    {
                        slcg!.Points[slidx].getNearPointOnLine(slcg!.Points[(slidx + 1) % slcg!.Points.Count].Point, mouse, ref lineMouse);
                    }
                }
            }

            /// <summary>
            /// Repeats the MouseDown steps on every move, so slcg, slidx and lineMouse follow the
            /// cursor.
            /// </summary>
            public virtual void MouseMove(Object sender, MouseEventArgs e)          // マウス移動
            {
                mouse = convMouse(e);
                if (control!.CurOp!.isMouseOnLine)
                {
                    lineMouse = default(Point?);
                    if (SelectLine(mouse, out slcg, out slidx))
                    {
                        slcg!.Points[slidx].getNearPointOnLine(slcg!.Points[(slidx + 1) % slcg!.Points.Count].Point, mouse, ref lineMouse);
                    }
                }
            }

            /// <summary>
            /// Repeats the MouseDown steps on release.
            /// </summary>
            public virtual void MouseUp(Object sender, MouseButtonEventArgs e)      // マウスボタン話し
            {
                mouse = convMouse(e);
                if (control!.CurOp!.isMouseOnLine)
                {
                    lineMouse = default(Point?);
                    if (SelectLine(mouse, out slcg, out slidx))
                    {
                        slcg!.Points[slidx].getNearPointOnLine(slcg!.Points[(slidx + 1) % slcg!.Points.Count].Point, mouse, ref lineMouse);
                    }
                }
            }

            /// <summary>
            /// True if either Shift key is down at the time of the call.
            /// </summary>
            public bool pressShiftKey() {
                return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }

            public bool pressCtrlKey() {
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }

            /// <summary>
            /// Finds the wall edge closest to po among CadRoom and CadDraws items in WallItems and
            /// skips every other element type. Only edges whose start index is within
            /// control.module / 4 of po are considered. Returns false with rindex -1 when none
            /// qualifies.
            /// </summary>
            protected bool SelectLine(Point po, out CadGeometry? rcg, out int rindex) {
                double minDist = double.MaxValue;
                rcg = null;
                rindex = -1;

                foreach (CadElement c in control!.cad.Figure!.WallItems) {
                    CadGeometry? cg = null;
                    if (c is CadRoom) {
                        cg = ((CadRoom)c).getCadGeometry();
                        if (cg == null) {
                            continue;
                        }
                    }
                    else if (c is CadDraws)
                    {
                        cg = ((ICadGeometry)c).getCadGeometry();
                        if (cg == null)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                    // For example, a module of 400 gives a search distance of 100.
                    int ix = cg.nearIndex(po, control!.module / 4.0);
                    // For geometry that is not a loop, the last point starts no edge. With 4 open
                    // points, index 3 is rejected.
                    if (ix != -1 && (cg.loop || cg.Points.Count - 1 != ix)) {
                        CadGeom gp = cg.Points[ix];
                        CadGeom np = cg.Points[cg.nextIndex(ix)];
                        // Distance from po to the edge between this point and the next one.
                        double edgeDist = cg.Points[ix].dist(gp.Point.X, gp.Point.Y, np.Point.X, np.Point.Y, po.X, po.Y);
                        // On a tie with the current best distance, the later edge wins only when
                        // its geometry contains po. Otherwise a strictly smaller distance wins.
                        if (CadCom.almostZero(edgeDist - minDist)) {
                            if (cg.containPoint(po, false)) {
                                minDist = edgeDist;
                                rcg = cg;
                                rindex = ix;
                            }
                        } else if (edgeDist < minDist) {
                            minDist = edgeDist;
                            rcg = cg;
                            rindex = ix;
                        }
                    }
                }

                if (rcg == null) {
                    rindex = -1;
                    return false;
                }
                return true;
            }
        }
        #endregion
        #region SnapGrid クラス

        /// <summary>
        /// Rounds positions to the control's grid through control.on_grid. It adds its marker
        /// ellipse in init and removes it in term.
        /// </summary>
        private class SnapGrid : Snap
        {
            Ellipse        markObj = new Ellipse() {
                StrokeThickness = 2, Stroke = Brushes.Blue, IsEnabled = false };

            public SnapGrid(CadView control) : base(control)
            {
            }

            public override void init()
            {
                control.canvas.Children.Add(markObj);
            }

            public override void term()
            {
                control.canvas.Children.Remove(markObj);
            }

            /// <summary>
            /// Rounds a single coordinate with the control's on_grid.
            /// </summary>
            public virtual double onGrid(double d) {
                return control!.on_grid(d);
            }

            public virtual Point onGrid(Point p) {
                return new Point(control.on_grid(p.X), control.on_grid(p.Y));
            }

            /// <summary>
            /// Rounds both coordinates unless isFree is set.
            /// </summary>
            public override Point snap(bool isFree, Point mouse) {
                return isFree ? mouse : onGrid(mouse);
            }

            /// <summary>
            /// Sets the current operation's raw, snapped and on-line mouse positions. relativeSnap
            /// gets the first chance, and when it handles the event nothing else is done.
            /// </summary>
            private void mouseOnGrid() {
                control.CurOp.orgmouse = this.mouse;
                if (control!.relativeSnap!.updateBySnapGrid(this))
                {
                    return;
                }
                // Grid rounding applies when the grid is shown and Shift is not held, or always
                // during a print selection operation.
                if (((control!.mainVM?.IsGridShow ?? false) && (!pressShiftKey()) || control.isPrintSelectOp()))
                {
                    control.CurOp.Mouse = onGrid(mouse);
                    if (control!.CurOp.isMouseOnLine && lineMouse.HasValue)
                    {
                        // The grid-rounded lineMouse is kept only if it still lies within the edge
                        // span. For example, on an edge from (0,0) to (100,0) with a grid of 10,
                        // (43,0) becomes (40,0) and is kept.
                        var lm = onGrid(lineMouse.Value);
                        if (CadCom.isOnlineSpan(lm, slcg!.Points[slidx].Point, slcg!.Points[(slidx + 1) % slcg!.Points.Count].Point))
                            control!.curOp.LineMouse = lm;
                        else
                            control!.CurOp.LineMouse = default(Point?);
                    }
                    else
                        control!.CurOp.LineMouse = default(Point?);
                }
                else
                {
                    // With no grid rounding, the raw position is used. LineMouse is set only when
                    // on-line mode found a point.
                    control.CurOp.Mouse = this.mouse;
                    control!.curOp.LineMouse = control!.CurOp.isMouseOnLine && lineMouse.HasValue ? lineMouse : default(Point?);
                }
            }

            public override void MouseDown(Object sender, MouseButtonEventArgs e) {
                base.MouseDown(sender, e);
                mouseOnGrid();
            }
            public override void MouseMove(Object sender, MouseEventArgs e) {
                base.MouseMove(sender, e);
                mouseOnGrid();
            }
            public override void MouseUp(object sender, MouseButtonEventArgs e) {
                base.MouseUp(sender, e);
                mouseOnGrid();
            }

            public override SnapType getSnapType()
            {
                return SnapType.Grid;
            }

            /// <summary>
            /// Nothing drawn here depends on scale.
            /// </summary>
            public override void scaleChanged()
            {
            }
        }
        #endregion
        #region SnapDivide クラス

        /// <summary>
        /// Splits the current edge into Div equal parts, draws a mark at each division point and
        /// uses the mark nearest the mouse. When there is none, it falls back to nextSnap.
        /// </summary>
        private class SnapDivide : Snap
        {
            /// <summary>
            /// The edge under consideration, as a geometry plus start index in idx. point holds the
            /// chosen division point, or null.
            /// </summary>
            protected CadGeometry? cg;
            protected Point? point;
            protected int? idx;
            /// <summary>
            /// The initializer value is replaced in the constructor.
            /// </summary>
            private int _div = 3;
            public int Div
            {
                get { return _div; }
                // Marks are redrawn only when the value actually changes.
                set
                {
                    if (_div != value)
                    {
                        _div = value;
                        update();
                    }
                }
            }
            protected List<Ellipse> posMarks = new List<Ellipse>();
            /// <summary>
            /// The snap used when no division point is available.
            /// </summary>
            protected Snap nextSnap;

            public SnapDivide(CadView control, Snap nextSnap) : base(control)
            {
                // Div starts from the CAD setting's GridNumber, or 1 when control.cad is null.
                _div = control.cad?.CadSetting.GridNumber ?? 1;
                this.nextSnap = nextSnap;
            }
            /// <summary>
            /// Marks are created by update, so there is nothing to add here.
            /// </summary>
            public override void init()
            {
            }
            public override void term()
            {
                clearMarks();
            }
            /// <summary>
            /// Removes every mark this snap added from the canvas and forgets them.
            /// </summary>
            protected void clearMarks()
            {
                foreach(Ellipse el in posMarks)
                    control.canvas.Children.Remove(el);
                posMarks.Clear();
            }

            /// <summary>
            /// Uses the division point nearest the given point on the edge under it. If there is
            /// none, the point is handed to the next snap in the chain.
            /// </summary>
            public override Point snap(bool isFree, Point mouse)
            {
                control.CurOp.orgmouse = mouse;
                if (control!.CurOp.isMouseOnLine && lineMouse.HasValue)
                {
                    // An edge already found by the mouse handlers in on-line mode is reused.
                    // Otherwise the edge is looked up at the given point.
                    cg = slcg;
                    idx = slidx;
                }
                else
                {
                    SelectLine(mouse, out cg, out var i);
                    idx = i == -1 ? null : i;
                }
                // this.mouse is swapped for the argument only while update runs. Distances are
                // then measured from the requested point, and the position from the mouse handlers
                // is restored afterwards. The marks stay drawn for the requested point.
                var m = this.mouse;
                this.mouse = mouse;
                update();
                this.mouse = m;
                if (point.HasValue)
                {
                    return point.Value;
                }
                else
                {
                    return nextSnap.snap(isFree, mouse);
                }
            }

            /// <summary>
            /// Runs after each base mouse handler. The nearest division point, or else nextSnap's
            /// result, becomes CurOp.Mouse. In on-line mode, LineMouse is handled the same way from
            /// lineMouse.
            /// </summary>
            public void mouseSnap()
            {
                control.CurOp.orgmouse = this.mouse;
                if (control!.CurOp.isMouseOnLine)
                {
                    if (lineMouse.HasValue)
                    {
                        cg = slcg;
                        idx = slidx;
                        update();
                        // nextSnap is called as free when the grid is hidden or Shift is held. For
                        // example, with the grid shown and Shift up it rounds to the grid.
                        control!.CurOp.LineMouse = point.HasValue ? point.Value : nextSnap!.snap(!control.mainVM.IsGridShow || pressShiftKey(), lineMouse.Value);
                    }
                    else
                    {
                        // In on-line mode with no edge hit, marks are removed and Mouse falls
                        // through to nextSnap.
                        point = default(Point?);
                        clearMarks();
                    }
                }
                else
                {
                    SelectLine(this.mouse, out cg, out var i);
                    idx = i == -1 ? null : i;
                    update();
                }
                control!.CurOp.Mouse = point.HasValue ? point.Value : nextSnap!.snap(!control.mainVM.IsGridShow || pressShiftKey(), this.mouse);
            }
            /// <summary>
            /// In select mode it only clears point. Otherwise it redraws a mark at each division of the
            /// current edge and highlights the one nearest the mouse, which becomes point.
            /// </summary>
            protected virtual void update() {
                if (control!.mainVM.SelectMode) {
                    point = null;
                    return;
                }
                clearMarks();
                Ellipse? curP = null;
                double smin = double.MaxValue;
                point = null;
                // A null idx becomes -1, so no edge means no marks and a null point.
                int cn = idx.GetValueOrDefault(-1);
                if (cn != -1)
                {
                    var n = cg!.Points[(cn + 1) % cg.Points.Count].Point;
                    // Division points between this point and the next one, wrapping to point 0
                    // after the last.
                    var v = cg.Points[cn].divide(n, Div);
                    foreach (var p in v)
                    {
                        Ellipse p1 = new Ellipse();
                        Point p3 = control!.tf.Transform(p);
                        // Each 4×4 mark is centred on the mapped point by offsetting it 2 left and
                        // 2 up.
                        Canvas.SetLeft(p1, p3.X - 2.0);
                        Canvas.SetTop(p1, p3.Y - 2.0);
                        p1.Stroke = Brushes.Blue;
                        p1.Fill = Brushes.Yellow;
                        p1.Width = 4.0;
                        p1.Height = 4.0;
                        p1.IsEnabled = false;
                        control!.canvas.Children.Add(p1);
                        posMarks.Add(p1);
                        // Distance is measured before mapping, in the same space as mouse. Because
                        // the test is strict, the first of two equally near marks wins.
                        double len = CadCom.dist(p, mouse);
                        if (len < smin) {
                            smin = len;
                            curP = p1;
                            point = p;
                        }
                    }
                    if (curP != null) {
                        // The chosen mark is drawn in magenta.
                        curP.Stroke = Brushes.Magenta;
                        curP.Fill = Brushes.Magenta;
                    }
                }
            }
            public override void MouseDown(Object sender, MouseButtonEventArgs e) {
                base.MouseDown(sender, e);
                mouseSnap();
            }
            public override void MouseMove(Object sender, MouseEventArgs e) {
                base.MouseMove(sender, e);
                mouseSnap();
            }
            public override void MouseUp(object sender, MouseButtonEventArgs e) {
                base.MouseUp(sender, e);
                mouseSnap();
            }

            public override SnapType getSnapType() {
                return SnapType.Divide;
            }

            /// <summary>
            /// Marks sit at canvas positions derived from tf, so they are rebuilt on scale change.
            /// </summary>
            public override void scaleChanged()
            {
                update();
            }
        }
        #endregion
        #region SnapRelative　クラス
        /// <summary>
        /// Variant of SnapDivide that places marks with rdivide, stepping by control.Grid from a
        /// near end of the edge toward a far end. The side choice is kept while the mouse stays on
        /// the same edge, so the stepping origin does not flip as the cursor moves along it.
        /// </summary>
        private class SnapRelative : SnapDivide
        {
            protected Point? nearSide;                   // スナップ対象となる近傍有効線
            protected Point? farSide;                    // スナップ対象となる遠方有効線
            protected int? oldIdx;                       // 直前のインデックス
            protected CadGeometry? oldCg;                // 直前のCADGeometry

            public SnapRelative(CadView control, Snap nextSnap) : base(control, nextSnap)
            {
            }

            protected override void update() {
                if (control!.mainVM.SelectMode) {
                    point = null;
                    return;
                }

                clearMarks();
                Ellipse? curP = null;
                double smin = double.MaxValue;
                point = default(Point?);
                int cn = idx.GetValueOrDefault(-1);
                if (cn != -1 && cg != null)
                {
                    // Sides are chosen again only when the edge changes, the index changes, or
                    // nearSide was cleared by returnFalse.
                    if (oldIdx == null || oldIdx != cn || oldCg != cg || !nearSide.HasValue)
                    {
                        // Only loop geometry wraps to point 0. Edge indices from SelectLine never
                        // start at the last point of an open geometry, so cn + 1 stays in range.
                        var n = cn + 1;
                        if (cg != null && cg!.loop)
                        {
                            n %= cg!.Points.Count;
                        }
                        var pm = cg!.Points[cn].Point;
                        var np = cg!.Points[n].Point;
                        // CadCom.selectSide sets nearSide and farSide from the edge ends and the
                        // mouse position.
                        CadCom.selectSide(pm, np, mouse, ref nearSide, ref farSide);
                    }
                    // The mark sequence comes from rdivide between the chosen near and far ends,
                    // using the control's grid step.
                    foreach (Point p in cg!.Points[cn].rdivide(nearSide!.Value, farSide!.Value, control.Grid))
                    {
                        Ellipse p1 = new Ellipse();
                        Point p3 = control!.tf.Transform(p);
                        Canvas.SetLeft(p1, p3.X - 2.0);
                        Canvas.SetTop(p1, p3.Y - 2.0);
                        // A mark exactly at the near end is drawn in orange-red.
                        p1.Stroke = p == nearSide ? Brushes.OrangeRed : Brushes.Blue;
                        p1.Fill = p == nearSide ? Brushes.OrangeRed : Brushes.Yellow;
                        p1.Width = 4.0;
                        p1.Height = 4.0;
                        p1.IsEnabled = false;
                        control!.canvas.Children.Add(p1);
                        posMarks.Add(p1);
                        double len = CadCom.dist(p, mouse);
                        if (len < smin)
                        {
                            smin = len;
                            curP = p1;
                            point = p;
                        }
                    }
                    if (curP != null)
                    {
                        curP.Stroke = Brushes.Magenta;
                        curP.Fill = Brushes.Magenta;
                    }
                    // The edge is remembered so the next update can keep the same near and far
                    // sides.
                    oldIdx = cn;
                    oldCg = cg;
                }
            }
            public override void MouseDown(Object sender, MouseButtonEventArgs e) {
                base.MouseDown(sender, e);
                mouseSnap();
            }
            public override void MouseMove(Object sender, MouseEventArgs e) {
                base.MouseMove(sender, e);
                mouseSnap();
            }
            public override void MouseUp(Object sender, MouseButtonEventArgs e) {
                base.MouseUp(sender, e);
                mouseSnap();
            }
            public override SnapType getSnapType() {
                return SnapType.Relative;
            }
            /// <summary>
            /// Called by SnapGrid before grid rounding. It returns false and leaves rounding to the
            /// grid when there is no view model, select mode is on, the user setting
            /// Auto_snap_relative is 0, no edge is found, or the edge is axis-aligned from a
            /// GeomPoint. A null UserSetting does not equal 0, so it does not stop the snap.
            /// </summary>
            public bool updateBySnapGrid(Snap snap)
            {
                if (control!.mainVM == null)
                {
                    return false;
                }
                if (control!.mainVM.SelectMode)
                {
                    return false;
                }
                if (0 == IxbeZo.Data.Storage.SettingsStorage.Instance.UserSetting?.Auto_snap_relative)
                {
                    return false;
                }

                // Copies the grid snap's mouse state, so both snaps use the same position and
                // edge.
                mouse = snap.mouse;
                lineMouse = snap.lineMouse;
                if (snap.slcg == null)
                {
                    if (!SelectLine(mouse, out cg, out var i))
                    {
                        // returnFalse also clears the marks and the remembered near side.
                        return returnFalse();
                    }
                    idx = i;
                }
                else
                {
                    cg = snap.slcg;
                    idx = snap.slidx;
                }
                var p1 = cg!.Points[idx!.Value];
                var p2 = cg!.Points[(idx!.Value + 1) % cg!.Points.Count];
                // Edges whose ends differ by less than 0.0001 in X or in Y are left to the grid
                // when they start at a GeomPoint. For example, (0,0) to (100,0.00005) counts as
                // horizontal.
                if (p1 is GeomPoint && (Math.Abs(p1.Point.X - p2.Point.X) < 0.0001 || Math.Abs(p1.Point.Y - p2.Point.Y) < 0.0001))
                {
                    return returnFalse();
                }
                update();
                // Same assignment rule as mouseSnap: a relative point wins, otherwise nextSnap is
                // used, free when the grid is hidden or Shift is held.
                if (control!.CurOp.isMouseOnLine && lineMouse.HasValue)
                    control!.curOp.LineMouse = point.HasValue ? point.Value : nextSnap!.snap(!control.mainVM.IsGridShow || pressShiftKey(), lineMouse.Value);
                if (point.HasValue)
                    control!.curOp.Mouse = point.Value;
                else
                    control!.curOp.Mouse = nextSnap!.snap(!control.mainVM.IsGridShow || pressShiftKey(), mouse);
                return true;
            }

            /// <summary>
            /// Resets the edge and near side and removes the marks. The next successful call then
            /// chooses sides again.
            /// </summary>
            private bool returnFalse()
            {
                cg = null;
                idx = null;
                nearSide = default(Point?);
                clearMarks();
                return false;
            }
        }
        #endregion
        #region SnapFree クラス

        /// <summary>
        /// Leaves positions unrounded, except that holding Shift while the grid is shown rounds to
        /// the grid, the reverse of SnapGrid.
        /// </summary>
        private class SnapFree : Snap
        {
            public SnapFree(CadView control) : base(control)
            {
            }

            public override void init()
            {
            }

            public override Point snap(bool isFree, Point mouse)
            {
                return mouse;
            }

            public virtual Point onGrid(Point p) {
                return new Point(control.on_grid(p.X), control.on_grid(p.Y));
            }

            private void mouseSnap() {
                control.CurOp.orgmouse = this.mouse;
                if (control.mainVM.IsGridShow && pressShiftKey()) {
                    control.CurOp.Mouse = onGrid(mouse);
                } else {
                    control.CurOp.Mouse = mouse;
                }
                // In on-line mode, lineMouse is passed on unrounded. Otherwise LineMouse is
                // cleared.
                control.CurOp.LineMouse = control.CurOp.isMouseOnLine ? lineMouse : default(Point?);
            }

            public override void MouseDown(Object sender, MouseButtonEventArgs e) {
                base.MouseDown(sender, e);
                mouseSnap();
            }
            public override void MouseMove(Object sender, MouseEventArgs e) {
                base.MouseMove(sender, e);
                mouseSnap();
            }
            public override void MouseUp(object sender, MouseButtonEventArgs e) {
                base.MouseUp(sender, e);
                mouseSnap();
            }

            public override void term()
            {
            }

            public override SnapType getSnapType()
            {
                return SnapType.Free;
            }

            public override void scaleChanged()
            {
            }
        }
        #endregion
        #region SnapGuid クラス

        /// <summary>
        /// Pulls the position to the nearest of the figure's GuidPoints within half a grid step.
        /// When no guide point is in range, it rounds to the grid or leaves the position raw.
        /// </summary>
        private class SnapGuid : Snap
        {
            Ellipse        markObj = new Ellipse() {
                StrokeThickness = 2, Stroke = Brushes.Blue, IsEnabled = false
            };

            public SnapGuid(CadView control) : base(control)
            {
            }

            public override void init()
            {
                control.canvas.Children.Add(markObj);
            }

            public override Point snap(bool isFree, Point mouse)
            {
                return isFree ? mouse : onGuid(mouse);
            }

            public override void term()
            {
                control.canvas.Children.Remove(markObj);
            }

            public virtual Point onGrid(Point p) {
                return new Point(control.on_grid(p.X), control.on_grid(p.Y));
            }

            public virtual Point onGuid(Point ms) {
                // For example, a Grid of 100 gives a range of 50. With the grid hidden, half of
                // Module is used instead.
                double hGrid = control.Grid / 2.0;
                if (!control.mainVM.IsGridShow) {
                    hGrid = control.Module / 2.0;
                }
                // distInRange yields null for points out of range. Matches are sorted by distance,
                // and DefaultIfEmpty turns an empty result into a null Point?. Equal distances
                // keep GuidPoints order.
                var q = control.cad.Figure!.GuidPoints
                    .Select(point => new {
                        point = point,
                        dist = CadCom.distInRange(point, ms, hGrid)
                    })
                    .Where(a => a.dist.HasValue)
                    .OrderBy(a => a.dist)
                    .Select(a => a.point)
                    .Cast<Point?>()
                    .DefaultIfEmpty()
                    .First();
                // With no guide point in range, the grid is used when shown and Shift is up.
                // Otherwise the raw position is returned.
                return (q == null) ? // 非該当
                    (control!.mainVM.IsGridShow && (!pressShiftKey()) ? onGrid(ms) : ms) :
                           // グリッド表示に合わせる or シフト
                    q.Value;    // あったら要素を返す
            }

            /// <summary>
            /// Sets only the raw and snapped positions. LineMouse is left as it was.
            /// </summary>
            private void mouseOnGuid() {
                control.CurOp.orgmouse = this.mouse;
                control.CurOp.Mouse = onGuid(mouse);
            }
            public override void MouseDown(Object sender, MouseButtonEventArgs e) {
                base.MouseDown(sender, e);
                mouseOnGuid();
            }
            public override void MouseMove(Object sender, MouseEventArgs e) {
                base.MouseMove(sender, e);
                mouseOnGuid();
            }
            public override void MouseUp(object sender, MouseButtonEventArgs e) {
                base.MouseUp(sender, e);
                mouseOnGuid();
            }

            public override SnapType getSnapType()
            {
                return SnapType.Guid;
            }

            public override void scaleChanged()
            {
            }
        }
        #endregion
        #region コントロールオペレーションクラス
        /// <summary>
        /// コントロールオペレーションクラス
        /// </summary>
        public abstract class ControlOp
        {
            /// <summary>
            /// Delegates supplied by the creator for start and end of the group. groudId tells
            /// groups apart, and canExecutable allows any operation unless a subclass overrides it.
            /// </summary>
            public Action init;
            public Action term;
            public abstract int groudId();
            public ControlOp(Action init, Action term)
            {
                this.init = init;
                this.term = term;
            }
            public virtual bool canExecutable(BaseOp op)
            {
                return true;
            }
        }
        #endregion
        #region 実行処理種類１：メイン
        /// <summary>
        /// Group id 0, with every operation allowed.
        /// </summary>
        public class MainControlOp : ControlOp
        {
            public MainControlOp(Action init, Action term) : base(init, term)
            {
            }
            public override int groudId()
            {
                return 0;
            }
        }
        #endregion
        #region 実行処理種類２：部品
        /// <summary>
        /// Group id 1 for a CadBihin target. It allows only a fixed list of ten operation types,
        /// the line, arc and circle drawing operations plus SelectOp and ViewRectOp.
        /// </summary>
        public class BihinControlOp : ControlOp
        {
            /// <summary>
            /// The CadBihin passed to the constructor.
            /// </summary>
            public CadBihin? targetPath { get; set; }
            public BihinControlOp(CadBihin bihin, Action init, Action term) : base(init, term)
            {
                targetPath = bihin;
            }
            public override int groudId()
            {
                return 1;
            }
            public override bool canExecutable(BaseOp op)
            {
                return op is LineOp || op is LineSerialOp || op is LineRectOp || op is LinePolyOp || op is LineArc3Op ||
                       op is LineArc2Op || op is CircleCenterOp || op is CircleOp || op is SelectOp || op is ViewRectOp;
            }
        }
        #endregion
        #region 実行処理種類３：敷地
        /// <summary>
        /// Group id 2, which allows only ShikichiOp and SelectOp.
        /// </summary>
        public class ShikichiControlOp : ControlOp
        {
            public ShikichiControlOp(Action init, Action term) : base(init, term)
            {
            }
            public override int groudId()
            {
                return 2;
            }
            public override bool canExecutable(BaseOp op)
            {
                return op is ShikichiOp || op is SelectOp;
            }
        }
        #endregion
    }
}

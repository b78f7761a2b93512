/*
 * Mouse-driven drawing operations nested in CadView, each a small state machine fed by
 * leftButtonDown, rightButtonDown, mouseMove and scaleChanged. Each operation keeps the points
 * clicked in model coordinates and draws a dashed or coloured preview on control.canvas,
 * converting positions with control.tf. When input is complete it turns the points into a
 * CadGeometry handed to newLine, newRoom or InputCadElement. The circle operations build a closed
 * ring from two half-arcs, the polygon operations validate vertices click by click, and the room
 * operations also show dimension labels that are positioned after layout. Preview shapes are put
 * on the canvas in changeView or the constructor, so each operation instance draws with its own
 * elements.
 */
namespace IxbeZo.CadLib
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using IxbeZo.ViewModels;
    using System.Windows.Media;
    using IxbeZo.Views.Info;
    using IxbeZo.Data.Storage;
    using IxbeZo.Views;
    using IxbeZo.Custom;

    public partial class CadView
    {
        /// <summary>
        /// 操作：円弧
        /// </summary>
        private partial class LineArc3Op : BaseArc3Op
        {
            /// <summary>
            /// Display name of this operation, the tangent-arc input variant built on BaseArc3Op.
            /// </summary>
            public override string Name
            {
                get { return "円弧接線入力"; }
            }

            // --------------------------------------------------------------------
            // constructor
            // --------------------------------------------------------------------
            /// <summary>
            /// 線分追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            /// <param name="vm">関連するビューモデル</param>
            public LineArc3Op(CadView control, SenUserControlViewModel vm) : base(control)
            {
                // Kept only so storeData can pass it to newLine together with the geometry.
                this.vm = vm;
            }


            /// <summary>
            /// Commits the arc: returns false and adds nothing when the inherited getCadGeometry
            /// yields null, otherwise adds the geometry as a line through newLine and reports
            /// success.
            /// </summary>
            public override bool storeData()
            {
                CadGeometry cg = this.getCadGeometry();
                if (cg == null)
                {
                    return false;
                }
                else
                {
                    this.newLine(cg, vm);
                    return true;
                }
            }//  storeData()
        } // class LineArc3Op

        /// <summary>
        /// 操作：円（直径入力）
        /// </summary>
        private class CircleOp : BaseOp
        {
            // 代参照プロパティ＆メソッド定義
            // --------------------------------------------------------------------
            public override string Name
            { get { return "円直径入力"; } }


            // 状態遷移用カウンター０から１に入力状態遷移して円弧描画
            private int state = 0;

            // クリックした２点の座標
            private Point[] point = new Point[2];

            // インスタンス作成時に追加する要素
            private Path rubberArc = new Path()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection() { 3, 1 }
            };

            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            // --------------------------------------------------------------------
            // constructor
            // --------------------------------------------------------------------
            /// <summary>
            /// 線分追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            /// <param name="vm">関連するビューモデル</param>
            public CircleOp(CadView control, SenUserControlViewModel vm) : base(control)
            {
                // vm is kept for newLine when a circle is committed; changeView then attaches the
                // preview path, which stays hidden until the first click moves state to 1.
                this.vm = vm;
                this.changeView(control);
            }// CircleOp

            /// <summary>
            /// コントロールを割り当てる
            /// </summary>
            /// <param name="control"></param>
            public override void changeView(CadView control)
            {
                // The base assignment runs first, then this operation's own preview path is added
                // to the new control's canvas.
                base.changeView(control);
                control.canvas.Children.Add(rubberArc);
            }// changeView

            // ------------------------------------------------------------------------
            //          指定点２点と半径により円弧の線を取得する
            //  戻り値    ジオメトリ
            // ------------------------------------------------------------------------
            public CadGeometry getCadGeometry()
            {
                // 作成した図形を格納するCadGeometryを作成する
                CadGeometry cg = new CadGeometry();
                // loop marks the geometry as a closed figure, so the two half-arcs added below
                // form one ring.
                cg.loop = true;

                // 半径の算定と格納
                double kor = CadCom.dist(point[0], point[1]) / 2;

                // 中心と半径を取得する
                Point tc;   // CalcOrc用 中心点格納
                double tr;     // CalcOrc用 半径格納
                // getArcParams takes the chord point[0]–point[1] with kor as the bulge and returns
                // centre and radius; on failure no geometry is built and leftButtonDown stays in
                // state 1. Example: point[0]=(0,0), point[1]=(100,0) gives kor=50.
                bool ans = CadCom.getArcParams(point[0], point[1], kor, out tc, out tr);
                if (!ans)
                    return null;

                GeomArc ga1 = new GeomArc();
                GeomArc ga2 = new GeomArc();
                // For two distinct clicks kor is positive, so ga1 starts at point[1], ga2 at
                // point[0], and kor is negated; in the example both arcs then carry h=-50 while
                // only ga1 has revflag set.
                ga1.revflag = (kor > 0);
                if (kor > 0)
                {
                    ga1.Point = point[1];
                    ga2.Point = point[0];
                    kor = -kor;
                }
                else
                {
                    ga1.Point = point[0];
                    ga2.Point = point[1];
                }
                // Both halves are bulge-type arcs with an empty reference point, the same h and
                // the radius tr returned by getArcParams, so together they trace the full circle
                // through the two clicked points.
                ga1.refp = new Point();
                ga1.isStroked = true;
                ga1.h = kor;
                ga1.r = tr;
                ga1.reft = GeomArc.refType.bulge;
                ga2.refp = new Point();
                ga2.isStroked = true;
                ga2.h = kor;
                ga2.r = tr;
                ga2.reft = GeomArc.refType.bulge;
                cg.Add(ga1);
                cg.Add(ga2);
                return cg;
            }

            /// <summary>
            ///      左ボタン押下イベント
            ///      線の始点を記録する
            /// </summary>
            public override void leftButtonDown()
            {
                base.leftButtonDown();

                // State 0: the click fixes point[0], which mouseMove has kept at the cursor. State
                // 1: the click commits the circle and drops back to state 0, ready for the next
                // circle.
                switch (state)
                {
                    case 0:
                        state++;
                        break;
                    case 1:
                        // Clicks closer than 0.0001 to the first point would give a zero radius,
                        // so they are ignored and state stays 1.
                        if (CadCom.dist(point[0], point[1]) >= 0.0001)
                        {
                            CadGeometry cg = this.getCadGeometry();
                            if (cg != null)
                            {
                                this.newLine(cg, vm);
                                // Only a successful build resets the state; when getCadGeometry
                                // returns null the operation keeps waiting for another second
                                // click.
                                state--;
                            }
                        }
                        break;
                }

                // The preview is refreshed after every click so it matches the new state at once.
                this.updateRubber();
            }   // leftButtonDown()

            /// <summary>
            ///      右ボタン押下イベント
            ///      線が一つ前のチェックポイントに戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();

                // Right click in state 1 drops the pending first point and hides the preview; in
                // state 0 it only refreshes the already hidden preview.
                if (state > 0)
                {
                    state--;
                }
                this.updateRubber();
            }   // rightButtonDown()

            /// <summary>
            ///     マウス移動イベント
            /// </summary>
            public override void mouseMove()
            {
                base.mouseMove();

                // Before the first click both points follow the cursor, so the click fixes the
                // first; afterwards only the second point moves.
                switch (state)
                {
                    case 0:
                        this.point[0] = this.point[1] = Mouse;
                        break;
                    case 1:
                        this.point[1] = Mouse;
                        break;
                }
                this.updateRubber();
            }

            // ------------------------------------------------------------------------
            // 　　　　　　 指定点２点と半径により円弧の線を取得する
            // ------------------------------------------------------------------------
            private StreamGeometry geomCircle(Point p0, Point p1)
            {
                // 中心と半径を取得する
                double r;   // CalcOrc用 半径格納
                // Called from updateRubber with screen coordinates. d is half the chord, e.g. 50
                // for points 100 apart, and is used as the bulge passed to getArcParams.
                double d = CadCom.dist(p0, p1) / 2;
                Point c;   // CalcOrc用 中心点格納
                c = new Point();
                bool ans = CadCom.getArcParams(p0, p1, d, out c, out r);
                if (!ans)
                    return null;

                StreamGeometry ret = new StreamGeometry();
                // Drawn as two arcs, p0 to p1 and back, because an arc whose start and end
                // coincide does not draw a full circle.
                using (StreamGeometryContext ctx = ret.Open())
                {
                    // d is a half-distance and so not negative here, which selects a
                    // counter-clockwise sweep; big asks for the large arc only when |d| exceeds
                    // the returned radius.
                    SweepDirection dircode = d < 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                    bool big = (Math.Abs(d) > r);     // 径による小弧・大弧
                    // The figure is neither filled nor closed; the second arc itself returns to
                    // p0.
                    ctx.BeginFigure(p0, false, false);
                    ctx.ArcTo(p1, new Size(r, r), 0, big, dircode, true, false); // 終了点
                    ctx.ArcTo(p0, new Size(r, r), 0, big, dircode, true, false); // 開始点
                }
                return ret;
            }   // geomCircle

            /// <summary>
            /// ラバーバンドの表示を更新
            /// </summary>
            private void updateRubber()
            {
                // State 0 hides the preview. State 1 converts both model points to screen with
                // control.tf and rebuilds the path; when geomCircle returns null the path simply
                // gets no data.
                switch (state)
                {
                    case 0:
                        rubberArc.Visibility = Visibility.Hidden;
                        break;

                    case 1:
                        Point p0 = control.tf.Transform(point[0]);
                        Point p1 = control.tf.Transform(point[1]);
                        StreamGeometry sg = this.geomCircle(p0, p1);
                        rubberArc.Data = sg;
                        rubberArc.Visibility = Visibility.Visible;
                        break;
                }
            }// updateRubber
        } // class CircleOp
        /// <summary>
        /// 操作：円（中心入力）
        /// </summary>
        internal class CircleCenterOp : BaseOp
        {
            // 代参照プロパティ＆メソッド定義
            // --------------------------------------------------------------------
            public override string Name
            { get { return "中心半径入力"; } }


            // 状態遷移用カウンター０から１に入力状態遷移して円弧描画
            private int state = 0;

            // クリックした２点の座標
            private Point[] point = new Point[2];

            // インスタンス作成時に追加する要素
            private Path rubberArc = new Path()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection() { 3, 1 }
            };

            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            // --------------------------------------------------------------------
            // constructor
            // --------------------------------------------------------------------
            /// <summary>
            /// 線分追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            /// <param name="vm">関連するビューモデル</param>
            public CircleCenterOp(CadView control, SenUserControlViewModel vm) : base(control)
            {
                // vm is kept for newLine; the preview path is added to the canvas right away and
                // stays hidden until state 1.
                this.vm = vm;
                control.canvas.Children.Add(rubberArc);
            }// CircleCenterOp constructor

            // ------------------------------------------------------------------------
            //          中心点と円周上の点により円の線を取得する
            //  戻り値    ジオメトリ
            // ------------------------------------------------------------------------
            public CadGeometry getCadGeometry()
            {
                // 作成した図形を格納するCadGeometryを作成する
                CadGeometry cg = new CadGeometry();
                // The circle is again a closed loop of two half-arcs; here point[0] is the centre
                // and point[1] a point on the circumference.
                cg.loop = true;     // ループ図形
                Point p0 = this.point[0];
                Point p1 = this.point[1];
                // Vector from the centre to the clicked rim point; its length is the radius.
                // Example: centre (0,0), rim (30,40) gives 50.
                Vector v = new Vector(p1.X - p0.X, p1.Y - p0.Y);

                // 半径の算定と格納
                double kor = v.Length;

                double l = kor;
                Point cPoint = p0;
                v.Normalize();
                // p0 is replaced by the rim point reflected through the centre, (-30,-40) in the
                // example, so the two arcs start at opposite ends of a diameter.
                p0 = new Point(-(p1.X - cPoint.X) + cPoint.X, -(p1.Y - cPoint.Y) + cPoint.Y);
                GeomArc ga1 = new GeomArc();
                GeomArc ga2 = new GeomArc();
                // For distinct points l is positive, so ga1 starts at p1, ga2 at the reflected
                // point, and l becomes -50 in the example, while r keeps the positive radius 50
                // for both.
                ga1.revflag = (l > 0);
                if (l > 0)
                {
                    ga1.Point = p1;
                    ga2.Point = p0;
                    l = -l;
                }
                else
                {
                    ga1.Point = p0;
                    ga2.Point = p1;
                }
                // Both halves are bulge-type arcs sharing h and r, the same shape CircleOp builds
                // from a diameter.
                ga1.refp = new Point();
                ga1.isStroked = true;
                ga1.h = l;
                ga1.r = kor;
                ga1.reft = GeomArc.refType.bulge;
                ga2.refp = new Point();
                ga2.isStroked = true;
                ga2.h = l;
                ga2.r = kor;
                ga2.reft = GeomArc.refType.bulge;
                cg.Add(ga1);
                cg.Add(ga2);
                return cg;
            }

            /// <summary>
            ///      左ボタン押下イベント
            ///      線の始点を記録する
            /// </summary>
            public override void leftButtonDown()
            {
                base.leftButtonDown();

                // Same click flow as CircleOp: the first click fixes the centre, the second
                // commits the circle and returns to state 0 for the next centre.
                switch (state)
                {
                    case 0:
                        state++;
                        break;
                    case 1:
                        // A rim point within 0.0001 of the centre would give a zero radius, so the
                        // click is ignored and state stays 1.
                        if (CadCom.dist(point[0], point[1]) >= 0.0001)
                        {
                            CadGeometry cg = this.getCadGeometry();
                            if (cg != null)
                            {
                                // newLine receives the closed two-arc geometry; state then drops
                                // back so the next click picks a new centre.
                                this.newLine(cg, vm);
                                state--;
                            }
                        }
                        break;
                }

                this.updateRubber();
            }   // leftButtonDown()
            /// <summary>
            ///      右ボタン押下イベント
            ///      線が一つ前のチェックポイントに戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();

                // Right click in state 1 drops the centre and hides the preview.
                if (state > 0)
                {
                    state--;
                }
                this.updateRubber();
            }   // rightButtonDown()

            /// <summary>
            ///     マウス移動イベント
            /// </summary>
            public override void mouseMove()
            {
                base.mouseMove();

                switch (state)
                {
                    // Before the first click both points follow the cursor; afterwards only the
                    // rim point moves and the centre stays fixed.
                    case 0:
                        this.point[0] = this.point[1] = Mouse;
                        break;
                    case 1:
                        this.point[1] = Mouse;
                        break;
                }
                this.updateRubber();
            }

            // ------------------------------------------------------------------------
            // 　　　　　　 中心点と円周上の点により円の線を取得する
            // ------------------------------------------------------------------------
            private StreamGeometry geomCircle(Point p0, Point p1)
            {
                // 半径の算定と格納
                Vector v = new Vector(p1.X - p0.X, p1.Y - p0.Y);

                // Works in screen coordinates: d is the radius and p0 becomes the reflection of p1
                // through the centre, so both arcs have radius d and each covers half the circle
                // between two opposite points.
                double d = v.Length, l = d;
                Point cPoint = p0;
                v.Normalize();
                p0 = new Point(-(p1.X - cPoint.X) + cPoint.X, -(p1.Y - cPoint.Y) + cPoint.Y);

                StreamGeometry ret = new StreamGeometry();
                using (StreamGeometryContext ctx = ret.Open())
                {
                    SweepDirection dircode = l < 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                    bool big = (Math.Abs(l) > d);     // 径による小弧・大弧
                    // As in CircleOp, two arcs are needed because a single arc from a point back
                    // to itself would not draw the circle.
                    ctx.BeginFigure(p0, false, false);
                    ctx.ArcTo(p1, new Size(d, d), 0, big, dircode, true, false); // 終了点
                    ctx.ArcTo(p0, new Size(d, d), 0, big, dircode, true, false); // 開始点
                }
                return ret;
            }   // geomCircle

            /// <summary>
            /// ラバーバンドの表示を更新
            /// </summary>
            private void updateRubber()
            {
                // Same preview handling as CircleOp: hidden in state 0, rebuilt in screen
                // coordinates in state 1.
                switch (state)
                {
                    case 0:
                        rubberArc.Visibility = Visibility.Hidden;
                        break;

                    case 1:
                        Point p0 = control.tf.Transform(point[0]);
                        Point p1 = control.tf.Transform(point[1]);
                        StreamGeometry sg = this.geomCircle(p0, p1);
                        rubberArc.Data = sg;
                        rubberArc.Visibility = Visibility.Visible;
                        break;
                }
            }// updateRubber
        } // class CircleCenterOp

        /// <summary>
        /// 操作：多角形追加
        ///      ポリゴン追加処理に転用してあるが、本来は導線用の処理として開発したもの
        /// </summary>
        public abstract class BasePolygonOp : BaseOp
        {
            // 代参照プロパティ＆メソッド定義
            // --------------------------------------------------------------------
            public override string Name
            { get { return isClosed ? "多角形入力" : "連続線入力"; } }

            // 作成した線の始点データのコレクション
            private PointCollection linePoints = new PointCollection();

            /// <summary>
            /// Confirmed vertices in model coordinates. state is kept equal to points.Count: each
            /// Add here is paired with state++, each RemoveAt with state--, and both are reset
            /// together after a successful storeData.
            /// </summary>
            public List<Point> points = new List<Point>();

            // 状態遷移用カウンター
            public int state = 0;
            /// <summary>
            /// Latest cursor position, used as the floating end of the rubber line and as the
            /// candidate vertex on a click.
            /// </summary>
            public Point lastPoint;

            // インスタンス作成時に追加する要素
            protected Polyline rubberLine = new Polyline();

            /// <summary>
            /// true makes Name report polygon input and turns on the crossing and closing checks in
            /// leftButtonDown; false gives open polyline input.
            /// </summary>
            public bool isClosed = true; // 閉じた図形になるか
            public BasePolygonOp(CadView control) : base(control)
            {
                // Attaches the dashed rubber polyline to the canvas; the derived room operation
                // calls changeView again for its own labels.
                this.changeView(control);
            }   // BasePolygonOp constructor

            /// <summary>
            /// コントロールを割り当てる
            /// </summary>
            public override void changeView(CadView control)
            {
                base.changeView(control);
                rubberLine.Stroke = Brushes.Blue;
                rubberLine.StrokeDashArray = new DoubleCollection() { 3, 1 };
                rubberLine.StrokeThickness = 3;
                // The polyline shares linePoints, so updateLines only has to refill that
                // collection for the preview to change.
                rubberLine.Points = this.linePoints;
                rubberLine.Visibility = Visibility.Hidden;
                control.canvas.Children.Add(rubberLine);
            }   // changeView

            /// <summary>
            ///      左ボタン押下（
            ///      線の始点を記録する
            /// </summary>
            public override void leftButtonDown()
            {
                base.leftButtonDown();
                lastPoint = this.Mouse;

                // The checks need at least two vertices: lastPostPoint is the second-to-last
                // vertex, lastPrePoint the last one, and lastPoint the click itself.
                if (state > 1)
                {
                    Point firstPoint = points[0];
                    Point lastPostPoint = points[state - 2];
                    Point lastPrePoint = points[state - 1];
                    Point tempPoint = new Point();

                    // 始点調整
                    if (isClosed)
                    {
                        // 仮置き場(point[state - 1])が、始点、仮置中(lastPoint)に重ならず、
                        // 平行な場合は、処理なし
                        // point[state - 1]) →仮置き場、point[state - 2] →仮置中
                        if (CadCom.isOnlineSpan(lastPoint, lastPrePoint, lastPostPoint) &&
                         !lastPoint.Equals(lastPrePoint) && !lastPoint.Equals(lastPostPoint))
                        {
                            // A click that isOnlineSpan places on the last segment, away from both
                            // of its ends, would fold the outline back over itself, so it is
                            // ignored.
                            return;    // ここから下の処理をしない
                        }
                        // 仮置き中(lastPoint)が、配置点(lastPointr)に重なる場合は、
                        // 配置点を取り消して、仮置中に移動した扱い
                        if (lastPoint.Equals(lastPostPoint))
                        {
                            // 配置点が1点以上ならば、配置点(state-1)を削除して、
                            // 仮置中への移動表現。一旦崩すと仮置中が1つ(state-1)
                            // 浮き上がって移動するイメージ。
                            if (state > 0)
                            {
                                // Clicking exactly on the second-to-last vertex removes the last
                                // vertex, as if it were picked up and moved back; no new vertex is
                                // added.
                                state--;
                                points.RemoveAt(state);
                            }
                            this.updateLines();
                            return;
                        }
                        // 仮置き場(point[state - 1])以外において、
                        // 仮置場と仮置中の線分が交差していないか検査
                        for (int i = 0; i < state - 2; i++)
                        {
                            // Tests the new segment lastPrePoint→lastPoint against every earlier
                            // segment except the last one, which shares lastPrePoint. Example with
                            // four vertices: segments 0–1 and 1–2 are tested, 2–3 is not.
                            Point p0 = points[i];
                            Point p1 = points[i + 1];
                            if (CadCom.crossPoint(p0, p1, lastPrePoint, lastPoint, ref tempPoint)
                                && CadCom.isOnlineSpan(tempPoint, p0, p1) && CadCom.isOnlineSpan(tempPoint, lastPrePoint, lastPoint) && !tempPoint.Equals(p1) && !tempPoint.Equals(lastPostPoint) && !tempPoint.Equals(firstPoint)
                                )
                            {
                                // A crossing that lies on both segments rejects the click; meeting
                                // at p1, at the second-to-last vertex or at the first vertex is
                                // allowed, so closing at the start point still works.
                                return;
                            }
                        }
                    }

                    // 終点調整
                    //　　 ・始点に戻る場合と後点に戻る場合で処理を変えている
                    if (lastPoint.Equals(firstPoint) && isClosed)
                    {
                        // A click on the first vertex closes the polygon: on success state and the
                        // vertex list are cleared. If storeData refuses, control falls through and
                        // the click is appended as an ordinary vertex.
                        if (storeData())
                        {
                            state = 0;
                            this.updateLines();
                            points = new List<Point>();
                            return;
                        }
                    }
                    else if (lastPoint.Equals(lastPrePoint))
                    {
                        // デフォルトの線入力処理から外れるfalseの場合は連続線入力機能の処理
                        // Closedならけんちあり
                        if (isClosed)
                        {
                            // 点との重なり検査
                            for (int i = 0; i < state - 2; i++)
                            {
                                // Clicking the last vertex again ends input. For closed shapes the
                                // implied closing segment from the first to the last vertex is
                                // first checked against earlier segments, and a crossing keeps
                                // input open.
                                Point p0 = points[i];
                                Point p1 = points[i + 1];
                                if (CadCom.crossPoint(p0, p1, points[0], lastPrePoint, ref tempPoint)
                                  && CadCom.isOnlineSpan(tempPoint, p0, p1) && CadCom.isOnlineSpan(tempPoint, firstPoint, lastPrePoint) && !tempPoint.Equals(lastPrePoint) && !tempPoint.Equals(firstPoint))
                                {
                                    return;
                                }
                            }
                        }
                        // Whether or not storeData accepts, this click never adds a vertex.
                        if (storeData())
                        {
                            state = 0;
                            this.updateLines();
                            points = new List<Point>();
                        }
                        return;
                    }
                    else
                    {
                        // 終点戻りでなければ、始点退避作業
                        if (isClosed && CadCom.isOnlineSpan(points[0], lastPrePoint, lastPoint))
                        {
                            // 始点線上に終点がある場合は処理無し
                            return;
                        }
                    }
                }

                // 何も引っかからなければとりあえず追加
                points.Add(this.Mouse);
                // Reached with fewer than two vertices or when no check above returned; closed
                // shapes have already turned away a new segment that passes over the first vertex.
                // The click becomes a new vertex.
                state++;
                this.updateLines();
            }

            /// <summary>
            ///     マウス移動イベント
            /// </summary>
            public override void mouseMove()
            {
                base.mouseMove();

                // ポリゴンの場合は、線分位置を調整する必要が有る。
                lastPoint = this.Mouse;
                // The preview follows the cursor; vertex validation happens only on clicks.
                this.updateLines();
            }

            /// <summary>
            ///      右ボタン押下イベント
            ///      線が一つ前のチェックポイントに戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();

                // Right click removes the last vertex; once none are left the preview hides and
                // the start-point guide returns.
                if (state > 0)
                {
                    state--;
                    points.RemoveAt(state);
                }
                this.updateLines();
            }   // rightButtonDown()

            /// <summary>
            /// 拡大率の変更時の処理
            /// </summary>
            public override void scaleChanged()
            {
                base.scaleChanged();
                // Rescaling changes the model-to-screen transform, so the preview polyline is
                // recomputed from model coordinates.
                this.updateLines();
            }

            /// <summary>
            /// ラバーバンドの位置を更新
            /// </summary>
            public void updateLines()
            {
                // Nothing can be converted until the view has a transform.
                if (control.tf == null)         // １００％の場合エラーになる。
                    return;

                // Rebuilt from scratch on each call: confirmed vertices converted to screen, then
                // the cursor point as the floating end once input has started. Example: two
                // vertices plus the cursor give a three-point polyline.
                linePoints.Clear();
                // 確定線分
                foreach (Point p in points)
                {
                    Point ctp = control.tf.Transform(p);
                    linePoints.Add(ctp);
                }
                // 仮線分
                if (state > 0)
                {
                    Point p = control.tf.Transform(lastPoint);
                    linePoints.Add(p);
                    // The guide text switches with the state: start-point prompt before the first
                    // vertex, next-point and undo prompt afterwards.
                    this.Guide("左クリック：次の点入力、右クリック：１点戻る");
                }
                else
                {
                    this.Guide("左クリック：始点入力");
                }
                // 仮線分、見えるか見えないか
                rubberLine.Visibility = (state == 0) ? Visibility.Hidden : Visibility.Visible;
            }   // updateLine
        } // class BasePolygonOp
        /// <summary>
        /// 操作：部屋矩形
        /// </summary>
        internal class RoomRectOp : BaseRectOp
        {
            // 関連するビューモデルの参照
            TextEditControllerViewModel tvm;
            /// <summary>
            /// Together with tvm, these view models are passed unchanged to newRoom when the
            /// rectangle is stored.
            /// </summary>
            HeyaFloorControllerViewModel fvm;
            HeyaTexControllerViewModel htvm;
            HeyaWallControllerViewModel wvm;

            // 代参照プロパティ＆メソッド定義
            // --------------------------------------------------------------------
            public override string Name
            { get { return "部屋矩形入力"; } }
            /// <summary>
            /// Semi-transparent labels showing the width, height and area of the rectangle being
            /// dragged.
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
            Label area = new Label()
            {
                FontSize = 16,
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255))
            };

            // --------------------------------------------------------------------
            // constructor
            // --------------------------------------------------------------------
            /// <summary>
            /// 矩形追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            public RoomRectOp(CadView control, TextEditControllerViewModel tvm, HeyaFloorControllerViewModel fvm, HeyaTexControllerViewModel htvm, HeyaWallControllerViewModel wvm) : base(control)
            {
                this.tvm = tvm;
                this.fvm = fvm;
                this.htvm = htvm;
                this.wvm = wvm;
                // changeView is called after the view models are stored so the labels are attached
                // to this control's canvas.
                this.changeView(control);
            }   // RoomRectOp constructor

            /// <summary>
            /// コントロールを割り当てる
            /// </summary>
            /// <param name="control"></param>
            public override void changeView(CadView control)
            {
                // The base setup runs first; the labels are added hidden and updateLabels shows
                // them only when input is under way.
                base.changeView(control);
                xlen.Visibility = System.Windows.Visibility.Hidden;
                ylen.Visibility = System.Windows.Visibility.Hidden;
                area.Visibility = System.Windows.Visibility.Hidden;
                control.canvas.Children.Add(xlen);
                control.canvas.Children.Add(ylen);
                control.canvas.Children.Add(area);
                this.updateLabels();
            }// changeView

            // ------------------------------------------------------------------------
            // 内容：アダプタの情報表示を更新する事
            // ------------------------------------------------------------------------
            private void updateLabels()
            {
                // Nothing is shown before a transform exists or before the first corner is placed.
                if (control.tf == null) return;
                if (state == 0)
                {
                    xlen.Visibility = System.Windows.Visibility.Hidden;
                    ylen.Visibility = System.Windows.Visibility.Hidden;
                    area.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                // 矩形のサイズを取得して文字列変換
                double l = Math.Abs(points[0].X - points[1].X);
                // Width l and height h come from the two corners held in points; cx,cy is the
                // centre and mx,my the second corner. Example: corners (0,0) and (3640,2730) give
                // l=3640, h=2730 and centre (1820,1365).
                double h = Math.Abs(points[0].Y - points[1].Y);
                double cx = (points[0].X + points[1].X) / 2;
                double cy = (points[0].Y + points[1].Y) / 2;
                double mx = (points[1].X);
                double my = (points[1].Y);
                xlen.Visibility = System.Windows.Visibility.Visible;
                ylen.Visibility = System.Windows.Visibility.Visible;

                // The format #####0.## shows at most two decimals and drops trailing zeros, e.g.
                // 3640 gives "3640" and 2.5 gives "2.5".
                xlen.Content = l.ToString("#####0." + "##");
                ylen.Content = h.ToString("#####0." + "##");

                // The width label is anchored at the middle of the edge through the second
                // corner's y, the height label at the middle of the edge through its x, and the
                // area label at the centre, all converted to screen with control.tf.
                Point xpo = control.tf.Transform(new Point(cx, my));
                Point ypo = control.tf.Transform(new Point(mx, cy));
                Point areapos = control.tf.Transform(new Point(cx, cy));
                double module = control.module;

                var unit = AppStorage.Instance.CadSetting.RoomUnit;
                var unitstr = unit.DisplayName();

                double ar;
                // Square-meter mode divides by 1,000,000: 3640×2730 gives 9.9372, shown as 9.94.
                // Otherwise the divisor is 2·module²; with module 910 that is 1,656,200, giving 6.
                if ((HeyaUnitType?)AppStorage.Instance.CadSetting.RoomUnit == HeyaUnitType.SquareMeter)
                {
                    ar = l * h / 1000000;
                }
                else
                {
                    ar = l * h / (module * module * 2);
                }

                // The unit's display name is written into the format string; areas below 0.001
                // keep the area label hidden.
                area.Content = ar.ToString("#####0." + "##" + unitstr);
                area.Visibility = (Math.Abs(ar) < 0.001) ? Visibility.Hidden : Visibility.Visible;
                // Placement needs ActualWidth and ActualHeight of labels whose text has just
                // changed, so it is deferred to Loaded priority, after layout has measured them.
                // The width label is raised by its height when the second corner's y is less than
                // the centre's, and the height label moves left by its width when its x is less.
                control.Dispatcher.BeginInvoke(new Action(() =>
                {
                    double height = (my < cy) ? -xlen.ActualHeight : 0;
                    Canvas.SetLeft(xlen, xpo.X - xlen.ActualWidth / 2);
                    Canvas.SetTop(xlen, xpo.Y + height);
                    double width = (mx < cx) ? -ylen.ActualWidth : 0;
                    Canvas.SetLeft(ylen, ypo.X + width);
                    Canvas.SetTop(ylen, ypo.Y - ylen.ActualHeight / 2);
                    Canvas.SetLeft(area, areapos.X - area.ActualWidth / 2);
                    Canvas.SetTop(area, areapos.Y - area.ActualHeight / 2);
                }), DispatcherPriority.Loaded);
            }
            // ------------------------------------------------------------------------
            // ９位置に対して、幅と高さとx,yを渡して、左上か座標を求める
            // ------------------------------------------------------------------------
            public void posIndex(double cx, double cy, double w, double h, int posidx, ref double mx, double my)
            {
                // posidx 0–8 addresses a 3×3 grid row by row: column posidx % 3 (left, center,
                // right), row posidx / 3 (top, center, bottom). Example: posidx 5 is column 2, row
                // 1, so mx becomes cx - w, putting a box of width w with its right edge at cx.
                int x = (posidx % 3);
                int y = (posidx / 3);
                switch (x)
                {
                    // left
                    case 0:
                        mx = 0;
                        break;
                    // center
                    case 1:
                        mx = -w / 2;
                        break;
                    // right
                    case 2:
                        mx = -w;
                        break;
                }
                switch (y)
                {
                    // top
                    case 0:
                        my = 0;
                        break;
                    // center
                    case 1:
                        my = -h / 2;
                        break;
                    // bottom
                    case 2:
                        my = -h;
                        break;
                }
                // The offset chosen from the column is added to the reference x to give the left
                // coordinate.
                mx = mx + cx;
                my = my + cy;
            }// posIndex
             // ------------------------------------------------------------------------
             // 内容：イベントハンドラ　左ダウン時　開始後
             // ------------------------------------------------------------------------
            public override void leftButtonDown_start()
            {
                // Each input event runs the base behaviour first so the labels read the updated
                // corners and state.
                base.leftButtonDown_start();
                this.updateLabels();
            }// leftButtonDown_start
             // ------------------------------------------------------------------------
             // 内容：イベントハンドラ　左ダウン時　終了後
             // ------------------------------------------------------------------------
            public override void leftButtonDown_end()
            {
                // After a click finishes, the labels reflect the completed or reset rectangle.
                base.leftButtonDown_end();
                this.updateLabels();
            }
            // ------------------------------------------------------------------------
            // 内容：イベントハンドラ　右クリック時　終了後
            // ------------------------------------------------------------------------
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // After a right click the state may be back to 0, which hides all three labels.
                this.updateLabels();
            }// rightButtonDown

            /// <summary>
            /// マウス移動イベント
            /// </summary>
            public override void mouseMove()
            {
                base.mouseMove();
                // Labels track the second corner while it follows the cursor.
                this.updateLabels();
            }// mouseMove

            /// <summary>
            /// 拡大率の変更時の処理
            /// </summary>
            public override void scaleChanged()
            {
                base.scaleChanged();
                // A new scale moves the screen anchors, so the labels are placed again.
                this.updateLabels();
            }// scaleChanged

            /// <summary>
            /// 入力した矩形から部屋を追加する
            /// </summary>
            public override bool storeData()
            {
                // 矩形を整頓してから吐き出す
                setRect();
                // setRect orders the corners into rect; a zero width or height adds no room and
                // returns false.
                if (rect.Width == 0 || rect.Height == 0) return false;

                // 作成した図形を格納するCadGeometryを作成する
                CadGeometry cg = new CadGeometry();
                cg.loop = true;

                // The four corners are stored in the order top-left, top-right, bottom-right,
                // bottom-left as a closed loop.
                GeomPoint[] gp = new GeomPoint[4];
                gp[0] = new GeomPoint();
                gp[0].Point = this.rect.TopLeft;
                gp[1] = new GeomPoint();
                gp[1].Point = this.rect.TopRight;
                gp[2] = new GeomPoint();
                gp[2].Point = this.rect.BottomRight;
                gp[3] = new GeomPoint();
                gp[3].Point = this.rect.BottomLeft;
                for (int i = 0; i < 4; i++)
                {
                    cg.Add(gp[i]);
                }

                // The room is created from the outline with the view models given at construction.
                this.newRoom(cg, tvm, fvm, htvm, wvm);
                return true;
            }   // storeData()
        } // class RoomRectOp
        /// <summary>
        /// 操作：多角形
        /// </summary>
        internal class RoomPolyOp : BasePolygonOp
        {
            // 関連するビューモデルの参照
            TextEditControllerViewModel tvm;
            /// <summary>
            /// Together with tvm, passed unchanged to newRoom when the polygon is stored.
            /// </summary>
            HeyaFloorControllerViewModel fvm;
            HeyaTexControllerViewModel htvm;
            HeyaWallControllerViewModel wvm;

            // 軸寸法
            Label xlen = new Label()
            {
                FontSize = 16,
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255))
            };
            /// <summary>
            /// Labels for the horizontal and vertical extent of the segment being drawn.
            /// </summary>
            Label ylen = new Label()
            {
                FontSize = 16,
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255))
            };
            // --------------------------------------------------------------------
            // constructor
            // --------------------------------------------------------------------
            /// <summary>
            /// 線分追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            public RoomPolyOp(CadView control, TextEditControllerViewModel tvm, HeyaFloorControllerViewModel fvm, HeyaTexControllerViewModel htvm, HeyaWallControllerViewModel wvm) : base(control)
            {
                this.tvm = tvm;
                this.fvm = fvm;
                this.htvm = htvm;
                this.wvm = wvm;
                // changeView runs after the view models are stored; through the base it also
                // attaches the rubber polyline.
                this.changeView(control);
            }   // RoomPolyOp constructor
            /// <summary>
            /// コントロールを割り当てる
            /// </summary>
            /// <param name="control"></param>
            public override void changeView(CadView control)
            {
                // The base changeView has already added the rubber polyline; the two labels start
                // hidden.
                base.changeView(control);
                xlen.Visibility = System.Windows.Visibility.Hidden;
                ylen.Visibility = System.Windows.Visibility.Hidden;
                control.canvas.Children.Add(xlen);
                control.canvas.Children.Add(ylen);
            }// changeView

            private void updateLabels()
            {
                // The labels describe the segment from the last vertex to the cursor; with no
                // vertex they hide.
                if (control.tf == null) return;
                if (state == 0)
                {
                    xlen.Visibility = System.Windows.Visibility.Hidden;
                    ylen.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                // 線分のサイズを取得して文字列変換
                var lastPrePoint = points[state - 1];
                // Horizontal and vertical extents of that segment; each label is shown only for a
                // non-zero extent. Example: last vertex (0,0), cursor (1820,0) shows 1820 and
                // hides the height label.
                double l = Math.Abs(lastPrePoint.X - lastPoint.X);
                double h = Math.Abs(lastPrePoint.Y - lastPoint.Y);
                double cx = (lastPrePoint.X + lastPoint.X) / 2;
                double cy = (lastPrePoint.Y + lastPoint.Y) / 2;
                xlen.Visibility = (l != 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                ylen.Visibility = (h != 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

                xlen.Content = l.ToString("#####0." + "##");
                ylen.Content = h.ToString("#####0." + "##");

                // The width label is anchored at the segment's middle at the cursor's y; the
                // height label at the cursor's x, centred vertically.
                Point xpo = control.tf.Transform(new Point(cx, lastPoint.Y));
                Point ypo = control.tf.Transform(new Point(lastPoint.X, cy));
                // Deferred to Loaded priority so the label sizes reflect the new text, as in
                // RoomRectOp.
                control.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // 位置修正
                    Canvas.SetLeft(xlen, xpo.X - xlen.ActualWidth / 2);
                    Canvas.SetTop(xlen, xpo.Y);
                    Canvas.SetLeft(ylen, ypo.X);
                    Canvas.SetTop(ylen, ypo.Y - ylen.ActualHeight / 2);
                }), DispatcherPriority.Loaded);
            }// updateLabels

            /// <summary>
            ///     左ボタン押下イベント
            ///     線の始点を記録する
            /// </summary>
            public override void leftButtonDown()
            {
                // base.leftButtonDown may add a vertex, store the room or reset state, so the
                // labels are updated only afterwards.
                base.leftButtonDown();
                this.updateLabels();
            }

            /// <summary>
            ///      右ボタン押下イベント
            ///      線が一つ前のチェックポイントに戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // After an undo the segment starts at the new last vertex, or the labels hide when
                // none remain.
                this.updateLabels();
            }   // rightButtonDown()

            /// <summary>
            ///     マウス移動イベント
            /// </summary>
            public override void mouseMove()
            {
                base.mouseMove();
                // Labels follow the floating segment as the cursor moves.
                this.updateLabels();
            }

            /// <summary>
            /// 拡大率の変更時の処理
            /// </summary>
            public override void scaleChanged()
            {
                base.scaleChanged();
                // A new scale changes the screen anchors, so the labels are moved.
                this.updateLabels();
            }

            /// <summary>
            ///     入力した多角形から部屋を追加する
            /// </summary>
            public override bool storeData()
            {
                // 面積が小さすぎる場合は追加しない
                double area = CadCom.area(points);
                // CadCom.area gives a signed area; near-zero outlines, such as collinear vertices,
                // are refused, and returning false leaves the polygon open in BasePolygonOp.
                if (Math.Abs(area) < 0.0001)
                {
                    return false;
                }
                // 作成した図形を格納するCadGeometryを作成する
                CadGeometry cg = new CadGeometry();
                cg.loop = true;

                // A negative area reverses the vertex order so the stored loop has one
                // orientation, which the comment below calls counter-clockwise. Example: three
                // vertices with negative area are stored as points[2], points[1], points[0].
                var count = points.Count;
                for (var i = 0; i < count; i++)
                {
                    GeomPoint g = new GeomPoint();
                    // 反時計回りにデータを格納する。
                    if (area < 0)
                    {
                        g.Point = points[count - i - 1];
                    }
                    else
                    {
                        g.Point = points[i];
                    }
                    cg.Add(g);
                }

                // The room is added from the oriented closed outline.
                this.newRoom(cg, tvm, fvm, htvm, wvm);
                return true;
            }   // storeData()
        } // class RoomPolyOp
        /// <summary>
        /// 操作：部屋円弧
        /// </summary>
        internal class RoomArcOp : BaseArc2Op
        {
            // 関連するビューモデルの参照
            TextEditControllerViewModel tvm;
            HeyaFloorControllerViewModel fvm;
            HeyaTexControllerViewModel htvm;
            HeyaWallControllerViewModel wvm;

            // 代参照プロパティ＆メソッド定義
            // --------------------------------------------------------------------
            public override string Name
            { get { return "部屋円弧入力"; } }

            /// <summary>
            /// 線分追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            public RoomArcOp(CadView control, TextEditControllerViewModel tvm, HeyaFloorControllerViewModel fvm, HeyaTexControllerViewModel htvm, HeyaWallControllerViewModel wvm) : base(control)
            {
                // The view models are kept for newRoom in storeData.
                this.tvm = tvm;
                this.fvm = fvm;
                this.htvm = htvm;
                this.wvm = wvm;
            }

            // ------------------------------------------------------------------------
            // 内容：対象図形を追加する
            // ------------------------------------------------------------------------
            public override bool storeData()
            {
                // getCadGeometry comes from BaseArc2Op; null means no valid arc shape, and nothing
                // is added.
                var cg = getCadGeometry();
                if (cg == null)
                {
                    return false;
                }
                else
                {
                    // 時計回りに揃える
                    if (!cg.isClockwise())
                    {
                        // The orientation is made clockwise before the loop is marked closed and
                        // handed to newRoom.
                        cg.reverse();
                    }
                    cg.loop = true;
                    this.newRoom(cg, tvm, fvm, htvm, wvm);
                    return true;
                }
            }//  storeData
        } // RoomArcOp

        /// <summary>
        /// 操作：建具
        /// </summary>
        internal partial class TateguOp : BaseOp
        {
            /// <summary>
            /// Display name, also used as the name of the InputCadElement created on commit.
            /// </summary>
            public override string Name
            { get { return "建具入力"; } }

            // 状態遷移用カウンター
            int state = 0;

            // クリックした点の座標
            Point[] point = new Point[4];


            // 一時保存用の建具情報
            private CadGeometry slcg1st;
            /// <summary>
            /// Snap target recorded at the first click: the figure under the cursor and its segment
            /// index, taken from control.curSnap.
            /// </summary>
            private int slidx1st;

            /// <summary>
            /// The yellow path previews the stretch along the line; the blue path shows the fitting
            /// outline; the label shows its length. Both paths start hidden, and all three are
            /// added to the canvas in changeView.
            /// </summary>
            private Path rubberLine = new Path()
            {
                Stroke = System.Windows.Media.Brushes.Yellow,
                StrokeThickness = 4,
                Visibility = Visibility.Hidden
            };
            private Path tateguShape = new Path()
            {
                Stroke = System.Windows.Media.Brushes.Blue,
                StrokeThickness = 2,
                Visibility = Visibility.Hidden
            };

            private Label tateguLength = new Label()
            {
                FontSize = 16,
                Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
                Padding = new Thickness(0)
            };

            // 作成した線の座標を格納するコレクション形状です。
            private CadGeometry cg;
            /// <summary>
            /// Set in changeView to the Points list of a fresh cg, so both fields refer to the same
            /// list.
            /// </summary>
            private List<CadGeom> linePoints;

            // 建具情報
            private string name;        // 建具名
            private string groupName;   // 建具群
            /// <summary>
            /// Settings of the fitting being placed, copied into each CadTategu on commit; seq also
            /// decides through Tategu.isCornerWindow whether a third point is asked for.
            /// </summary>
            private int seq;
            private int dircode;
            private bool isAmado;
            private bool isKousi;
            private bool isCenter;
            private bool isFrame;
            private bool isUpside;

            // 関連するビューモデルの参照
            TateguUserControlViewModel vm;

            // --------------------------------------------------------------------
            // constructor
            // --------------------------------------------------------------------

            /// <summary>
            ///      建具追加コマンド
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            /// <param name="vm">関連するビューモデル</param>
            public TateguOp(CadView control, TateguUserControlViewModel vm) : base(control)
            {
                // isMouseOnLine is turned on; leftButtonDown reads LineMouse, which may have no
                // value, for the first three points.
                this.isMouseOnLine = true;

                this.vm = vm;
                // Every property change of the view model re-runs setProperty, keeping the fitting
                // settings in step; setProperty also runs once now so the fields are filled before
                // the first click.
                vm.PropertyChanged += Vm_PropertyChanged;
                this.setProperty();

                this.changeView(control);
            }   // TateguOp

            /// <summary>
            ///     コントロールを割り当てる
            /// </summary>
            /// <param name="control"></param>
            public override void changeView(CadView control)
            {
                base.changeView(control);
                // Each assigned control gets a new geometry, and linePoints is pointed at its
                // Points list.
                this.cg = new CadGeometry();
                this.linePoints = cg.Points;

                control.canvas.Children.Add(this.rubberLine);
                control.canvas.Children.Add(this.tateguShape);
                control.canvas.Children.Add(this.tateguLength);
            }// changeView

            private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Any property change, whatever its name, refreshes all fitting settings.
                this.setProperty();
            }

            // ------------------------------------------------------------------------
            // 内容：マウス左ボタン押下
            // ------------------------------------------------------------------------
            /// <summary>
            ///         左ボタン押下イベント
            ///         線の始点を記録する
            /// </summary>
            public override void leftButtonDown()
            {
                base.leftButtonDown();
                // States: 0 waits for a start point on a line, 1 for the end point, 2 (corner
                // windows only) for the third point, 3 for a free click that commits. In states
                // 0–2 a click without a LineMouse value returns early and skips the preview
                // update.
                switch (state)
                {
                    case 0:
                        if (!this.LineMouse.HasValue) return;
                        this.point[0] = this.point[1] = this.LineMouse.Value;

                        // 一時保存
                        slcg1st = control.curSnap.slcg;             // 配置場所の図形
                        slidx1st = control.curSnap.slidx;           // その場所での線分と端部

                        state = 1;
                        break;
                    case 1:
                        if (!this.LineMouse.HasValue) return;
                        // The end point must be at least 1 unit from the start; closer clicks keep
                        // state 1. Example: start (0,0), click (0,0.5) is ignored.
                        if (CadCom.dist(point[0], this.LineMouse.Value) >= 1)
                        {
                            this.point[1] = this.point[2] = this.LineMouse.Value;
                            // Corner windows need a third point on a line before the final click;
                            // other fittings go straight to state 3.
                            if (Tategu.isCornerWindow(seq))
                            {
                                state = 2;
                            }
                            else
                            {
                                state = 3;
                            }
                        }
                        break;

                    case 2:
                        if (!this.LineMouse.HasValue) return;

                        // 一点目、二点目を追加した状態で三点目を入力する
                        if (CadCom.dist(point[1], this.LineMouse.Value) < 1)
                        {
                            break;
                        }
                        this.point[2] = this.point[3] = this.LineMouse.Value;

                        state = 3;
                        break;
                    case 3:
                        // The last point uses orgmouse rather than LineMouse, so it need not lie
                        // on a line; it is not part of the geometry stored below.
                        this.point[3] = this.orgmouse;

                        // If storeData fails, state stays 3 and the user can click again.
                        if (this.storeData())
                        {
                            // A new local cg shadows the field. The element gets two points, or
                            // three for a corner window, and InputCadElement then adds it to the
                            // current figure under this operation's name.
                            CadGeometry cg = new CadGeometry();
                            CadTategu ts = new CadTategu();
                            ts.name = this.name;
                            ts.groupName = this.groupName;
                            ts.tateguId = this.seq;
                            ts.dc = this.dircode;
                            ts.isAmado = this.isAmado;
                            ts.isKousi = this.isKousi;
                            ts.isCenter = this.isCenter;
                            ts.isFrame = this.isFrame;
                            ts.isUpside = this.isUpside;

                            GeomPoint[] geo = new GeomPoint[ts.isCornerWindow() ? 3 : 2];
                            geo[0] = new GeomPoint();
                            geo[1] = new GeomPoint();
                            geo[0].Point = this.point[0];
                            geo[1].Point = this.point[1];

                            cg.Add(geo[0]);
                            cg.Add(geo[1]);
                            if (ts.isCornerWindow())
                            {
                                geo[2] = new GeomPoint();
                                geo[2].Point = this.point[2];
                                cg.Add(geo[2]);
                            }
                            ts.Geo = cg;
                            new InputCadElement(this.Name, this.control.cad.Figure, ts).invoke();
                            // Back to state 0, ready for the next fitting with the same settings.
                            state = 0;
                        }
                        break;
                }
                this.updateRubbers();
            }// leftButtonDown()

            // ------------------------------------------------------------------------
            // 内容：マウス移動イベント
            // ------------------------------------------------------------------------
            public override void mouseMove()
            {
                base.mouseMove();
                // In state 3 the free cursor drives point[3]; earlier, point[state] follows
                // LineMouse only while it has a value, otherwise it keeps the last position on a
                // line.
                if (state == 3)
                {
                    this.point[state] = orgmouse;
                }
                else
                {
                    if (LineMouse.HasValue) this.point[state] = LineMouse.Value;
                }

                updateRubbers();
            }


            // ------------------------------------------------------------------------
            // 内容：マウス右ボタン押下イベント
            // ------------------------------------------------------------------------
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // Steps back one input: 1→0, 2→1, and 3→2 for corner windows or 3→1 otherwise,
                // also hiding the fitting outline.
                switch (state)
                {
                    // 全削除
                    case 1:
                        state = 0;
                        break;
                    case 2:
                        state = 1;
                        break;
                    case 3:
                        state = Tategu.isCornerWindow(seq) ? 2 : 1;
                        tateguShape.Visibility = Visibility.Hidden;
                        break;
                    case 0:
                        break;
                }
                // The point for the restored state restarts at the cursor so the preview does not
                // jump to an old position.
                this.point[state] = this.Mouse;
                updateRubbers();
            }// rightButtonDown()
        }   // class TateguOp
    }
}

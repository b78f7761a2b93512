/*
 * Provides mouse-driven input operations for CadView and the shared pieces they build on. BaseOp
 * receives the snapped Mouse position, keeps a marker on the view's overlay canvas, and turns
 * finished input into document elements through InputCadElement; finish hands control back to the
 * view. BaseLineOp, BaseRectOp, BaseArc2Op and BaseArc3Op are click state machines: left clicks
 * advance state, the last click calls storeData, and state goes back to 0 only when storeData
 * accepts the input, while a right click steps back. Rubber-band shapes are canvas elements placed
 * through control.tf and are skipped while tf is null. Concrete operations enter lines,
 * rectangles, arcs, hand-drawn stairs and the building site.
 */
using IxbeZo.Custom;
using IxbeZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
        #region 操作の基底クラス
        /// <summary>
        /// 操作の基底クラス。マウスの位置（スナップが書き込む）と入力のフックを持つ。
        /// 操作はキャンバスを自分の表示に使うので、作成時にキャンバスを空にする。
        /// </summary>
        public abstract class BaseOp : IOperation, ISubOp
        {
            // 登録先のビュー
            protected CadView control;

            /// <summary>
            /// 操作名（コマンドのメッセージにも使う）
            /// </summary>
            public abstract string Name { get; }

            /// <summary>
            /// スナップ後のマウス位置（図面座標）
            /// </summary>
            public Point Mouse { get; set; }

            /// <summary>
            /// スナップ有効線上のマウス位置（線上にないときはnull）
            /// </summary>
            public Point? LineMouse { get; set; }

            // スナップ前のマウス位置（図面座標）
            public Point orgmouse;

            // 線上の位置を使う操作か
            public bool isMouseOnLine;

            // グリッドに合わせない操作か
            public bool isFreeGrid;

            // 右クリックを操作で使ったのでコンテキストメニューを出さない
            public bool contextMenuHandled;

            // マウス位置のマーカー
            private HandlePoint marker = new HandlePoint()
            {
                Form = HandlePoint.FormType.Circle,
                Width = 8,
                Height = 8,
                Stroke = Brushes.Blue,
                StrokeThickness = 1.3,
                IsHitTestVisible = false,
                Visibility = Visibility.Hidden
            };
            private bool markerVisible;

            /// <summary>
            /// 前の操作の表示を消してキャンバスを受け取る
            /// </summary>
            /// <param name="control">登録先となるキャンバス</param>
            public BaseOp(CadView control)
            {
                this.control = control;
                // Clearing removes the previous operation's rubber bands and marker from the
                // shared canvas.
                control.canvas.Children.Clear();
            }

            public virtual void leftButtonDown() { }
            public virtual void rightButtonDown() { }
            public virtual void leftButtonUp() { }
            public virtual void rightButtonUp() { }
            public virtual void mouseMove()
            {
                // Only the marker follows the mouse here; subclasses update their own shapes after
                // calling this.
                updateMarkers();
            }
            public virtual void leftDrag() { }
            public virtual void rightDrag() { }

            /// <summary>
            /// 拡大率の変更時の処理
            /// </summary>
            public virtual void scaleChanged()
            {
                updateMarkers();
            }

            /// <summary>
            /// コントロールを割り当てる。何度呼ばれても表示が重ならないようキャンバスを空にする。
            /// </summary>
            public virtual void changeView(CadView control)
            {
                this.control = control;
                control.canvas.Children.Clear();
                // Removing before adding keeps exactly one MouseLeave subscription, however often
                // changeView runs for the same view.
                control.MouseLeave -= this.mouseLeave;
                control.MouseLeave += this.mouseLeave;
            }

            /// <summary>
            /// 操作の終了。中断していた操作があればそれに戻る。
            /// </summary>
            public virtual void finish(OpStatus status)
            {
                // The marker is hidden and the handler removed before finish_op, which hands
                // control to whatever the view runs next.
                hideMarkers();
                control.MouseLeave -= this.mouseLeave;
                control.finish_op(status);
            }

            /// <summary>
            /// サブ操作の結果を受け取る
            /// </summary>
            public virtual void result(OpStatus status, BaseOp op) { }

            /// <summary>
            /// 入力したデータを登録する
            /// </summary>
            public virtual bool storeData()
            {
                return true;
            }

            public virtual void draw(DrawingContext dc, double mag) { }

            public virtual void mouseEnter(object sender, MouseEventArgs e) { }

            public virtual void mouseLeave(object sender, MouseEventArgs e)
            {
                // Only the visual is hidden; markerVisible stays set, so the next mouseMove shows
                // the marker again.
                marker.Visibility = Visibility.Hidden;
            }

            public virtual double onGrid(double d)
            {
                // isFreeGrid bypasses the view's grid rounding.
                return isFreeGrid ? d : control.on_grid(d);
            }

            /// <summary>
            /// 操作の案内を表示する
            /// </summary>
            public void Guide(string msg)
            {
                control.Guide = msg;
            }

            protected bool pressCtrl()
            {
                return control.pressCtrlKey();
            }

            /// <summary>
            /// マウス位置のマーカーを表示する
            /// </summary>
            protected void showMarkers()
            {
                markerVisible = true;
                updateMarkers();
            }

            protected void hideMarkers()
            {
                markerVisible = false;
                marker.Visibility = Visibility.Hidden;
            }

            private void updateMarkers()
            {
                // There is nothing to place until showMarkers has been called and the view has a
                // transform.
                if (!markerVisible || control.tf == null)
                {
                    return;
                }
                // キャンバスが空にされていたら置き直す
                if (!control.canvas.Children.Contains(marker))
                {
                    control.canvas.Children.Add(marker);
                }
                // Mouse is in drawing coordinates; the marker is centered on its canvas position,
                // so an 8×8 marker at canvas (100,50) gets Left 96 and Top 46.
                Point p = conv(Mouse);
                Canvas.SetLeft(marker, p.X - marker.Width / 2);
                Canvas.SetTop(marker, p.Y - marker.Height / 2);
                marker.Visibility = Visibility.Visible;
            }

            /// <summary>
            /// 図面座標からキャンバス座標へ変換
            /// </summary>
            protected Point conv(Point p)
            {
                // The update methods here check control.tf for null before converting.
                return control.tf.Transform(p);
            }

            /// <summary>
            /// 壁を追加する（線の色と厚さはビューモデルから）
            /// </summary>
            protected void newKabe(CadGeometry cg, KabeHasiraUserControlViewModel vm)
            {
                CadDraws kabe = new CadDraws();
                kabe.geo = cg;
                // The wall layer uses the panel's thickness and color with mitred joins.
                kabe.setAttr(CadFigure.Layer.Wall, new CadDrawAttr()
                {
                    PenSize = vm.ComboThickness,
                    color = vm.ComboBackground,
                    join = PenLineJoin.Miter
                });
                // The white layer is narrower than the wall pen by CadDoc.whiteOffset and is
                // stroked and filled white.
                kabe.setAttr(CadFigure.Layer.Wall_White, new CadDrawAttr()
                {
                    PenSize = vm.ComboThickness - CadDoc.whiteOffset,
                    color = Colors.White,
                    fillColor = Colors.White,
                    join = PenLineJoin.Miter
                });
                CadDraws.AddAllWallAttr(kabe);
                // The element is added through InputCadElement under the operation's name.
                new InputCadElement(this.Name, control.cad.Figure, kabe).invoke();
            }

            /// <summary>
            /// 線を追加する（線の属性はビューモデルから）
            /// </summary>
            protected void newLine(CadGeometry cg, SenUserControlViewModel vm)
            {
                CadLine line = new CadLine();
                line.geo = cg;
                line.attr.color = vm.LineColor;
                line.attr.PenSize = vm.LineWidth;
                line.attr.selectedPenDash = vm.LineDash;
                new InputCadElement(this.Name, control.cad.Figure, line).invoke();
            }

            /// <summary>
            /// 部屋を追加する。床（壁の属性も持つ）と部屋名をパネルのビューモデルから作る。
            /// </summary>
            protected void newRoom(CadGeometry cg, TextEditControllerViewModel tvm, HeyaFloorControllerViewModel fvm, HeyaTexControllerViewModel htvm, HeyaWallControllerViewModel wvm)
            {
                CadRoom room = new CadRoom();
                room.module = control.module;

                CadDraws floor = new CadDraws();
                floor.tag = CadRoom.TagFloor;
                floor.geo = cg;
                // The floor must be in Items before setRoomFloor and setRoomWall run, because both
                // reach it through room.getFloor.
                room.Items.Add(floor);
                setRoomFloor(room, fvm, htvm);
                setRoomWall(room, wvm);

                // 部屋名は床の中央に置く
                CadText name = room.getName();
                name.drawLayer = CadFigure.Layer.Figure;
                name.selectLayer = name.drawLayer;
                name.isPart = true;
                Rect bound = cg.getBound();
                // Example: a bound at X 0, Y 0 with width 4 and height 2 puts the name at (2,1).
                name.Location = new Point(bound.X + bound.Width / 2, bound.Y + bound.Height / 2);
                // The location is set first; setRoomName changes only the name's rich text and
                // vertical flag.
                setRoomName(room, tvm);
                // modified is called once the floor, walls and name are all set.
                room.modified();

                new InputCadElement(this.Name, control.cad.Figure, room).invoke();
            }

            /// <summary>
            /// 部屋パネルの床の値（色、不透明度、グラデーション、模様、テクスチャー）を部屋の床に写す. 入力と、選択中の部屋の変更で使う
            /// </summary>
            public static void setRoomFloor(CadRoom room, HeyaFloorControllerViewModel fvm, HeyaTexControllerViewModel htvm)
            {
                room.Opacity = fvm.HeyaColorOpacity;
                room.FloorGradStyle = fvm.HeyaFloorGradStyle;
                CadDrawAttr yuka = new CadDrawAttr();
                // A floor brush that is not a SolidColorBrush falls back to white, and the hatch
                // color falls back to black in the same way.
                CadRoom.setYuka(yuka, (fvm.HeyaFloorFillColor as SolidColorBrush)?.Color ?? Colors.White, room.Opacity, room.FloorGradStyle);
                CadRoom.setHatch(yuka, fvm.HeyaFloorStyle, 0);
                yuka.hatching.color = (fvm.HeyaFloorStyleColor as SolidColorBrush)?.Color ?? Colors.Black;
                // A texture is applied only when it is enabled and a path is given.
                if (htvm.IsHeyaTexture && !string.IsNullOrEmpty(htvm.HeyaImageFullPath))
                {
                    CadRoom.setImage(yuka, htvm.HeyaImageFullPath);
                }
                room.getFloor().setAttr(CadFigure.Layer.Floor, yuka);
            }

            /// <summary>
            /// 部屋パネルの壁の種類で部屋の壁の属性を作り直す. 入力と、選択中の部屋の変更で使う
            /// </summary>
            public static void setRoomWall(CadRoom room, HeyaWallControllerViewModel wvm)
            {
                room.kabeType = wvm.WallType;
                CadDraws floor = room.getFloor();
                // Existing Wall and Wall_White attributes are cleared before MakeWallAttr rebuilds
                // them for room.kabeType.
                floor.attrs.RemoveAll(x => x.layer == CadFigure.Layer.Wall || x.layer == CadFigure.Layer.Wall_White);
                CadRoom.MakeWallAttr(floor, room.kabeType);
                CadDraws.AddAllWallAttr(floor);
            }

            /// <summary>
            /// 部屋パネルの部屋名（文字、表示形式、縦書き）を部屋に写す. 入力と、選択中の部屋の変更で使う
            /// </summary>
            public static void setRoomName(CadRoom room, TextEditControllerViewModel tvm)
            {
                room.BaseName = tvm.BaseName;
                room.displayForm = tvm.HeyaDisplay;
                CadText name = room.getName();
                name.RichText = tvm.RoomNameRichText;
                // Vertical writing is on only when a font view model exists and reports vertical
                // writing.
                name.isTate = tvm.FontVm?.IsVerticalWriting == true;
            }
        }

        /// <summary>
        /// ２点入力の基底クラス（始点、終点で確定）
        /// </summary>
        public abstract class BaseLineOp : BaseOp
        {
            // 状態遷移用カウンター（0:始点入力 1:終点入力）
            protected int state = 0;

            // クリックした２点の座標
            protected Point[] point = new Point[2];

            // ラバーバンド
            private Line rubberLine = new Line()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection() { 3, 1 },
                Visibility = Visibility.Hidden
            };

            public BaseLineOp(CadView control) : base(control)
            {
                // changeView is virtual; here it adds the rubber line to the canvas the base
                // constructor just cleared.
                this.changeView(control);
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                control.canvas.Children.Add(rubberLine);
                updateRubber();
            }

            /// <summary>
            /// ラバーバンドを差し替える
            /// </summary>
            protected void setRubber(Line l)
            {
                control.canvas.Children.Remove(rubberLine);
                rubberLine = l;
                control.canvas.Children.Add(rubberLine);
                updateRubber();
            }

            protected void hiddenRubber()
            {
                rubberLine.Visibility = Visibility.Hidden;
            }

            protected void visibleRubber()
            {
                rubberLine.Visibility = Visibility.Visible;
            }

            // 線上の位置を使う操作ではLineMouse、それ以外はMouse
            private Point? inputPoint()
            {
                // With isMouseOnLine, a null LineMouse means there is no valid point, and clicks
                // are ignored.
                return isMouseOnLine ? LineMouse : Mouse;
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                Point? p = inputPoint();
                if (!p.HasValue)
                {
                    return;
                }
                switch (state)
                {
                    case 0:
                        // Both points start equal, so the rubber line has zero length until the
                        // mouse moves.
                        this.point[0] = this.point[1] = p.Value;
                        state = 1;
                        break;
                    case 1:
                        this.point[1] = p.Value;
                        // If storeData rejects the input, state stays 1 and the user can pick
                        // another end point.
                        if (storeData())
                        {
                            state = 0;
                        }
                        break;
                }
                updateRubber();
            }

            /// <summary>
            /// 右クリックで始点入力に戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                if (state > 0)
                {
                    // A right click only steps back from end input to start input; at start input
                    // it just refreshes the display.
                    state--;
                }
                updateRubber();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                Point? p = inputPoint();
                if (p.HasValue)
                {
                    if (state == 0)
                    {
                        // Before the first click both points follow the mouse.
                        this.point[0] = this.point[1] = p.Value;
                    }
                    else
                    {
                        this.point[1] = p.Value;
                    }
                }
                updateRubber();
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                updateRubber();
            }

            /// <summary>
            /// ラバーバンドの表示を更新
            /// </summary>
            protected void updateRubber()
            {
                if (control.tf == null)
                {
                    return;
                }
                // At start input the rubber line is hidden and only the guide changes.
                if (state == 0)
                {
                    hiddenRubber();
                    this.Guide("左クリック：始点入力");
                    return;
                }
                Point sp = conv(point[0]);
                Point ep = conv(point[1]);
                rubberLine.X1 = sp.X;
                rubberLine.Y1 = sp.Y;
                rubberLine.X2 = ep.X;
                rubberLine.Y2 = ep.Y;
                visibleRubber();
                this.Guide("左クリック：終点入力、右クリック：始点入力に戻る");
            }
        }

        /// <summary>
        /// 矩形入力の基底クラス（対角の２点）
        /// </summary>
        public abstract class BaseRectOp : BaseOp
        {
            // 状態遷移用カウンター（0:始点入力 1:終点入力）
            protected int state = 0;

            // クリックした２点の座標
            protected Point[] points = new Point[2];

            // 整頓した矩形
            protected Rect rect;

            // ラバーバンド
            private Polygon rubberRect = new Polygon()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection() { 3, 1 },
                Visibility = Visibility.Hidden
            };

            public BaseRectOp(CadView control) : base(control)
            {
                this.changeView(control);
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                control.canvas.Children.Add(rubberRect);
                updateRubber();
            }

            /// <summary>
            /// ２点から矩形を作る
            /// </summary>
            protected void setRect()
            {
                // A Rect made from two points is normalized: points (5,8) and (2,3) give X 2, Y 3,
                // width 3 and height 5.
                rect = new Rect(points[0], points[1]);
            }

            /// <summary>
            /// ラバーバンドの線種（nullは既定の破線）
            /// </summary>
            protected void lineStyle(DoubleCollection dash)
            {
                rubberRect.StrokeDashArray = dash ?? new DoubleCollection() { 3, 1 };
            }

            // 始点を入力した後
            public virtual void leftButtonDown_start() { }

            // 終点を入力した後
            public virtual void leftButtonDown_end() { }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                switch (state)
                {
                    case 0:
                        points[0] = points[1] = Mouse;
                        state = 1;
                        updateRubber();
                        // leftButtonDown_start runs after state has become 1 and the rubber is
                        // shown.
                        leftButtonDown_start();
                        break;
                    case 1:
                        points[1] = Mouse;
                        if (storeData())
                        {
                            state = 0;
                        }
                        updateRubber();
                        // leftButtonDown_end also runs when storeData rejected the input, in which
                        // case state is still 1.
                        leftButtonDown_end();
                        break;
                }
            }

            /// <summary>
            /// 右クリックで始点入力に戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                if (state > 0)
                {
                    state--;
                }
                updateRubber();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                if (state == 0)
                {
                    points[0] = points[1] = Mouse;
                }
                else
                {
                    points[1] = Mouse;
                }
                updateRubber();
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                updateRubber();
            }

            private void updateRubber()
            {
                if (control.tf == null)
                {
                    return;
                }
                if (state == 0)
                {
                    rubberRect.Visibility = Visibility.Hidden;
                    this.Guide("左クリック：始点入力");
                    return;
                }
                Rect r = new Rect(points[0], points[1]);
                // The four corners are converted one by one, so the outline stays correct even if
                // tf rotates or skews.
                rubberRect.Points = new PointCollection()
                {
                    conv(r.TopLeft), conv(r.TopRight), conv(r.BottomRight), conv(r.BottomLeft)
                };
                rubberRect.Visibility = Visibility.Visible;
                this.Guide("左クリック：終点入力、右クリック：始点入力に戻る");
            }
        }

        /// <summary>
        /// 円弧入力の基底クラス（始点、終点、円弧上の中点）
        /// </summary>
        public abstract class BaseArc2Op : BaseOp
        {
            // 状態遷移用カウンター（0:始点 1:終点 2:膨らみ、接線円弧では 1:接線方向 2:終点）
            protected int state = 0;

            // 始点、終点、円弧の中点（接線円弧では始点、接線方向の点、終点）
            protected Point[] point = new Point[3];

            /// <summary>
            /// BaseArc3Op shares this path and draws its tangent arc into it.
            /// </summary>
            protected Path rubberArc = new Path()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection() { 3, 1 },
                Visibility = Visibility.Hidden
            };

            public BaseArc2Op(CadView control) : base(control)
            {
                this.changeView(control);
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                control.canvas.Children.Add(rubberArc);
                updateRubber();
            }

            /// <summary>
            /// 入力した３点から円弧を作る（始点の円弧と終点）。作れないときはnull。
            /// </summary>
            protected virtual CadGeometry getCadGeometry()
            {
                // h is the bulge worked out from the start, the end and the picked point on the
                // arc; getArcParams then gives the radius and fails for inputs that make no arc.
                double h = CadCom.bulgeOfArc(point);
                double r;
                if (!CadCom.getArcParams(point[0], point[1], h, out r))
                {
                    return null;
                }
                CadGeometry cg = new CadGeometry();
                // The arc is stored as a GeomArc at the start with reft bulge, followed by a plain
                // point at the end.
                cg.Add(new GeomArc() { Point = point[0], h = h, r = r, reft = GeomArc.refType.bulge, isStroked = true });
                cg.Add(new GeomPoint() { Point = point[1] });
                return cg;
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                switch (state)
                {
                    case 0:
                        // All three points start at the click, so the rubber shows nothing until
                        // the mouse moves.
                        point[0] = point[1] = point[2] = Mouse;
                        state = 1;
                        break;
                    case 1:
                        // 始点と同じ位置は弦にも接線の向きにもならないので無視する
                        if (CadCom.dist(point[0], Mouse) >= 0.0001)
                        {
                            // The third point starts at the second and then follows the mouse.
                            point[1] = point[2] = Mouse;
                            state = 2;
                        }
                        break;
                    case 2:
                        point[2] = Mouse;
                        // If no arc can be made, state stays 2 and another point on the arc can be
                        // picked.
                        if (storeData())
                        {
                            state = 0;
                        }
                        break;
                }
                updateRubber();
            }

            /// <summary>
            /// 右クリックで一つ前の入力に戻る
            /// </summary>
            public override void rightButtonDown()
            {
                base.rightButtonDown();
                if (state > 0)
                {
                    state--;
                }
                // The point for the restored step moves to the cursor; stepping back from 2 to 1,
                // for example, puts the second point under the mouse.
                point[state] = Mouse;
                updateRubber();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                if (state == 0)
                {
                    point[0] = point[1] = point[2] = Mouse;
                }
                else
                {
                    // Only the point for the current step follows the mouse; earlier points stay
                    // fixed.
                    point[state] = Mouse;
                }
                updateRubber();
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                updateRubber();
            }

            protected virtual void updateRubber()
            {
                if (control.tf == null)
                {
                    return;
                }
                switch (state)
                {
                    case 0:
                        rubberArc.Visibility = Visibility.Hidden;
                        this.Guide("左クリック：始点入力");
                        return;
                    case 1:
                        this.Guide("左クリック：終点入力、右クリック：始点入力に戻る");
                        break;
                    case 2:
                        this.Guide("左クリック：円弧上の点を入力、右クリック：終点入力に戻る");
                        break;
                }
                // In state 1 the bulge is 0, so the rubber is a straight line from the start to
                // the cursor; in state 2 a failed arc also shows as a straight line.
                CadGeometry cg = (state == 2) ? getCadGeometry() : null;
                rubberArc.Data = arcDraw(control, point[0], point[1], (cg?.Points[0] as GeomArc)?.h ?? 0);
                rubberArc.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 接線円弧入力の基底クラス（始点、接線方向、終点）。入力の流れは３点円弧と同じ
        /// </summary>
        public abstract class BaseArc3Op : BaseArc2Op
        {
            // 接線の補助線
            private Line tangentLine = new Line()
            {
                Stroke = Brushes.Yellow,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection() { 3, 3 },
                Visibility = Visibility.Hidden
            };

            /// <summary>
            /// The base constructor calls changeView, which resolves to this class's override;
            /// tangentLine already exists at that point because field initializers run before the
            /// base constructor.
            /// </summary>
            public BaseArc3Op(CadView control) : base(control)
            {
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                control.canvas.Children.Add(tangentLine);
                updateRubber();
            }

            /// <summary>
            /// 始点で接線に接し終点を通る円弧を作る。作れないときはnull。
            /// </summary>
            protected override CadGeometry getCadGeometry()
            {
                double h, r;
                // Returns null when the end coincides with the start or when getArcParams finds no
                // arc tangent to the direction toward point[1].
                if (CadCom.dist(point[0], point[2]) < 0.0001 || !CadCom.getArcParams(point[0], point[2], point[1], out h, out r))
                {
                    return null;
                }
                CadGeometry cg = new CadGeometry();
                // refp keeps the tangent direction point, and reft records that the arc was
                // entered by tangent.
                cg.Add(new GeomArc() { Point = point[0], h = h, r = r, refp = point[1], reft = GeomArc.refType.tangent, isStroked = true });
                cg.Add(new GeomPoint() { Point = point[2] });
                return cg;
            }

            protected override void updateRubber()
            {
                if (control.tf == null)
                {
                    return;
                }
                if (state == 0)
                {
                    tangentLine.Visibility = Visibility.Hidden;
                    rubberArc.Visibility = Visibility.Hidden;
                    this.Guide("左クリック：始点入力");
                    return;
                }
                Point sp = conv(point[0]);
                Point tp = conv(point[1]);
                tangentLine.X1 = sp.X;
                tangentLine.Y1 = sp.Y;
                tangentLine.X2 = tp.X;
                tangentLine.Y2 = tp.Y;
                tangentLine.Visibility = Visibility.Visible;
                // While the tangent direction is being entered, only the helper line is shown.
                if (state == 1)
                {
                    rubberArc.Visibility = Visibility.Hidden;
                    this.Guide("左クリック：接線の方向を入力、右クリック：始点入力に戻る");
                    return;
                }
                CadGeometry cg = getCadGeometry();
                rubberArc.Data = arcDraw(control, point[0], point[2], (cg?.Points[0] as GeomArc)?.h ?? 0);
                rubberArc.Visibility = Visibility.Visible;
                this.Guide("左クリック：終点入力、右クリック：接線の入力に戻る");
            }
        }

        /// <summary>
        /// 図面上の円弧（始点、終点、弧高）をキャンバス上の線にする。弧高0は直線。
        /// </summary>
        private static Geometry arcDraw(CadView control, Point p0, Point p1, double h)
        {
            CadGeometry cg = new CadGeometry();
            cg.Add(new GeomArc() { Point = p0, h = h });
            cg.Add(new GeomPoint() { Point = p1 });
            // The arc is built in drawing coordinates and then transformed by tf as a whole, so
            // the returned geometry is in canvas coordinates.
            cg.transform(control.tf.Value);
            return cg.getDraw(false);
        }

        /// <summary>
        /// 中断した操作とその時のキャンバスの表示
        /// </summary>
        public class BackupOp
        {
            public BaseOp opObj;
            /// <summary>
            /// These are the canvas elements of the suspended operation, kept so its display can be
            /// put back.
            /// </summary>
            public List<UIElement> elements;
        }
        #endregion

        #region 位置入力
        /// <summary>
        /// サブ操作：位置を一つ入力する。左クリックで確定、右クリックで戻る。
        /// </summary>
        public class LocationSubOp : BaseOp
        {
            public override string Name
            { get { return "位置入力"; } }

            /// <summary>
            /// 入力した位置
            /// </summary>
            public Point Point { get; private set; }

            public LocationSubOp(CadView control) : base(control)
            {
                // The marker is this operation's only display.
                this.showMarkers();
                this.Guide("左クリック：位置入力、右クリック：戻る");
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                // The snapped Mouse is saved before finish, so the caller can read Point when it
                // receives OK.
                this.Point = this.Mouse;
                this.finish(OpStatus.OK);
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // A right click ends with OpStatus.Back and leaves Point unset.
                this.finish(OpStatus.Back);
            }
        }
        #endregion

        #region 線の入力
        /// <summary>
        /// 操作：線分
        /// </summary>
        internal class LineOp : BaseLineOp
        {
            public override string Name
            { get { return "線分入力"; } }

            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            public LineOp(CadView control, SenUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
            }

            public override bool storeData()
            {
                // 長さのない線は追加しない
                if (CadCom.almostZero(CadCom.dist2(this.point[0], this.point[1])))
                {
                    // A rejected line keeps BaseLineOp in state 1, so another end point can be
                    // picked.
                    return false;
                }
                CadGeometry cg = new CadGeometry();
                cg.Add(new GeomPoint() { Point = this.point[0] });
                cg.Add(new GeomPoint() { Point = this.point[1] });
                this.newLine(cg, vm);
                return true;
            }
        }

        /// <summary>
        /// 操作：連続線
        /// </summary>
        internal class LineSerialOp : BasePolygonOp
        {
            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            public LineSerialOp(CadView control, SenUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
                this.isClosed = false;
            }

            public override bool storeData()
            {
                // A connected line needs at least two points.
                if (points.Count < 2)
                {
                    return false;
                }
                CadGeometry cg = new CadGeometry();
                foreach (Point p in points)
                {
                    cg.Add(new GeomPoint() { Point = p });
                }
                this.newLine(cg, vm);
                return true;
            }
        }

        /// <summary>
        /// 操作：多角形
        /// </summary>
        internal class LinePolyOp : BasePolygonOp
        {
            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            public LinePolyOp(CadView control, SenUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
                this.isClosed = true;
            }

            public override bool storeData()
            {
                // 面積が小さすぎる場合は追加しない
                double area = CadCom.area(points);
                // The absolute value accepts either winding; collinear points give area 0 and are
                // rejected.
                if (Math.Abs(area) < 0.0001)
                {
                    return false;
                }
                CadGeometry cg = new CadGeometry();
                cg.loop = true;
                foreach (Point p in points)
                {
                    cg.Add(new GeomPoint() { Point = p });
                }
                this.newLine(cg, vm);
                return true;
            }
        }

        /// <summary>
        /// 操作：矩形
        /// </summary>
        internal class LineRectOp : BaseRectOp
        {
            public override string Name
            { get { return "矩形入力"; } }

            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            public LineRectOp(CadView control, SenUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
            }

            public override bool storeData()
            {
                setRect();
                // Two clicks on one horizontal or vertical line give zero width or height and are
                // rejected.
                if (rect.Width == 0 || rect.Height == 0) return false;
                CadGeometry cg = new CadGeometry();
                cg.loop = true;
                // The corners are added in the order top-left, top-right, bottom-right,
                // bottom-left.
                cg.Add(new GeomPoint() { Point = rect.TopLeft });
                cg.Add(new GeomPoint() { Point = rect.TopRight });
                cg.Add(new GeomPoint() { Point = rect.BottomRight });
                cg.Add(new GeomPoint() { Point = rect.BottomLeft });
                this.newLine(cg, vm);
                return true;
            }
        }

        /// <summary>
        /// 操作：円弧（始点、終点、円弧上の点）
        /// </summary>
        internal class LineArc2Op : BaseArc2Op
        {
            public override string Name
            { get { return "円弧入力"; } }

            // 関連するビューモデルの参照
            SenUserControlViewModel vm;

            public LineArc2Op(CadView control, SenUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
            }

            public override bool storeData()
            {
                CadGeometry cg = this.getCadGeometry();
                if (cg == null)
                {
                    return false;
                }
                this.newLine(cg, vm);
                return true;
            }
        }

        /// <summary>
        /// 操作：円弧（接線）
        /// </summary>
        private partial class LineArc3Op
        {
            // 関連するビューモデルの参照
            SenUserControlViewModel vm;
        }
        #endregion

        #region 階段の入力
        /// <summary>
        /// 操作：手書きの階段（階段の線を連続線で入力し、最後の点をもう一度クリックで確定）
        /// </summary>
        internal class KaidanOp : BasePolygonOp
        {
            public override string Name
            { get { return "階段入力"; } }

            // 関連するビューモデルの参照
            KaidanUserControlViewModel vm;

            public KaidanOp(CadView control, KaidanUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
                this.isClosed = false;
            }

            /// <summary>
            /// パネルの値で階段を追加する（段数はsetPanelValuesで決める）
            /// </summary>
            public override bool storeData()
            {
                if (points.Count < 2)
                {
                    return false;
                }
                CadKaidan kaidan = new CadKaidan();
                CadGeometry cg = new CadGeometry();
                // DanArray alternates points and edges: even index 2i is point i and odd index
                // 2i+1 is the edge from point i to i+1, so 3 points give a length of 5.
                kaidan.DanArray = new int[points.Count * 2 - 1];
                for (int i = 0; i < points.Count; i++)
                {
                    cg.Add(new GeomPoint() { Point = points[i] });
                    if (i == 0) continue;
                    // 長さのない辺があれば追加しない
                    double len = (points[i] - points[i - 1]).Length;
                    // A repeated point makes a zero-length flight, and the whole stair is
                    // rejected.
                    if (CadCom.almostZero(len))
                    {
                        return false;
                    }
                }
                kaidan.geo = cg;
                // Step counts are filled in before the element is added to the figure.
                setPanelValues(kaidan, vm, control);
                new InputCadElement(this.Name, control.cad.Figure, kaidan).invoke();
                return true;
            }

            /// <summary>
            /// 手書きタブの値を階段に写す. 入力と、選択中の階段の変更で使う.
            /// 辺の段数は一間（モジュールの２倍）の段数から段を並べる長さに合わせ、曲がりの点は曲がり段、始点と終点は0.
            /// 選択中の階段では、一間段数か曲がり段が変わった時（changedがその名前）だけ段数を決め直す
            /// </summary>
            public static void setPanelValues(CadKaidan kaidan, KaidanUserControlViewModel vm, CadView control, string changed = null)
            {
                kaidan.Width = vm.Width;
                kaidan.Position = vm.Position;
                kaidan.Cut = vm.Cut;
                kaidan.FillColor = vm.ComboBackground;
                kaidan.Ikken = vm.Ikken;
                kaidan.Magari = vm.Magari;
                kaidan.IsReversed = vm.IsReversed;
                kaidan.IsWithVector = vm.IsWithVector;
                kaidan.IsOffsetedWidth = vm.IsOffsetedWidth;
                kaidan.IsOffsetedEdge = vm.IsOffsetedEdge;
                // i runs over the edges, from 0 to the point count minus 2.
                for (int i = 0; i + 1 < kaidan.geo.Points.Count; i++)
                {
                    // When changed names some other property, only the values above are copied and
                    // the step counts are kept.
                    if (changed == null || changed == nameof(vm.Ikken))
                    {
                        double len = kaidan.flightLength(i, control.cad.Figure.Kabew2);
                        // Example: flightLength 3640, Ikken 14 and module 910 give 3640 × 14 /
                        // 1820 = 28 steps; a very short flight still gets at least 1.
                        kaidan.DanArray[2 * i + 1] = Math.Max(1, (int)Math.Round(len * vm.Ikken / (control.module * 2)));
                    }
                    // Only interior points (i ≥ 1) get the turn count; index 0 and the last index
                    // are never written here.
                    if (i > 0 && (changed == null || changed == nameof(vm.Magari))) kaidan.DanArray[2 * i] = vm.Magari;
                }
            }
        }
        #endregion

        #region 敷地
        public partial class ShikichiOp
        {
            // 関連するビューモデルの参照
            private ShikichiUserControlViewModel vm;

            // 入力の状態
            private State opState = State.AddPoint;

            // 辺の長さの入力欄とその辺のラベル
            private TextBox textBox = new TextBox() { Visibility = Visibility.Hidden };
            private Label lastLabel;

            // 結ぶ線の始点と終点
            private Point[] linePoint = new Point[2];
            private Line linkLine = new Line()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection() { 2, 2 },
                Visibility = Visibility.Hidden
            };

            // マウスの下の点（-1:なし）と結ぶ先の点（-1:なし、-2:辺への垂線の足）
            private int pointInedx = -1;
            private int pointInedx2 = -1;

            // 垂線を下ろす辺
            private CadLink targetLink;

            // 次のコンテキストメニューを出さない
            private bool noMenu;

            // 図面の敷地
            private CadBuildingSite cadSite;

            // 座標一覧で選択している点
            private List<ShikichiUserControlViewModel.Coordinate> selectedPoints = new List<ShikichiUserControlViewModel.Coordinate>();

            /// <summary>
            /// コマンド実行中か（入れ子の実行を数える）
            /// </summary>
            public bool CommandProcessing
            {
                get { return commandProcessing > 0; }
                // This is a counter, not a flag: setting it true twice and false once still reads
                // true.
                set { commandProcessing += value ? 1 : -1; }
            }

            /// <summary>
            /// 敷地入力。図面の敷地の点と辺をパネルに読み込む（敷地がなければ作る）。
            /// </summary>
            public ShikichiOp(CadView control, ShikichiUserControlViewModel vm) : base(control)
            {
                this.vm = vm;
                // An existing site is reused; otherwise a newly initialized site is added to the
                // figure found by name.
                cadSite = getSite();
                if (cadSite == null)
                {
                    cadSite = new CadBuildingSite().Initialize();
                    control.Cad.figures[control.Cad.getFigure("敷地")].Add(cadSite);
                }

                // Each coordinate keeps its index in the site's point list, and a null list gives
                // no points.
                points = new ShikichiUserControlViewModel.CoordinateCollection(
                    (cadSite.points ?? new List<Point>()).Select((p, i) => new ShikichiUserControlViewModel.Coordinate(p.X, p.Y, i)));
                // Links are rebuilt as new CadLink objects from the site's links, and areas are
                // taken from the links that have one.
                links = new ShikichiUserControlViewModel.LinkCollection(cadSite.links.Select(x => new CadLink(x)));
                areas = new ObservableCollection<CadArea>(links.Where(x => x.area != null).Select(x => x.area));
                foreach (ShikichiUserControlViewModel.Coordinate c in points)
                {
                    // Editing a coordinate in the panel calls CoordinateValueChanged through
                    // PointValueChanged.
                    c.PropertyChanged += PointValueChanged;
                }
                vm.Points = points;
                vm.Links = links;
                vm.Areas = areas;
                setEventHandlers();

                // 一覧の選択を図に映す
                vm.selectChanged = (s, e) =>
                {
                    // Removed items are dropped before added ones are appended, so a point that is
                    // both removed and added in one change stays selected.
                    foreach (var c in e.RemovedItems.OfType<ShikichiUserControlViewModel.Coordinate>()) selectedPoints.Remove(c);
                    selectedPoints.AddRange(e.AddedItems.OfType<ShikichiUserControlViewModel.Coordinate>());
                    updatePointMarks();
                };
                vm.linkSelectChanged = (s, e) =>
                {
                    // Link selection is stored on the links themselves, and then the labels are
                    // redrawn.
                    foreach (var l in e.RemovedItems.OfType<CadLink>()) l.isSelected = false;
                    foreach (var l in e.AddedItems.OfType<CadLink>()) l.isSelected = true;
                    updateLabels();
                };

                textBox.KeyDown += keyDown;
                // The text box and link line go onto the canvas after the base constructor has
                // cleared it.
                control.canvas.Children.Add(textBox);
                control.canvas.Children.Add(linkLine);

                // 辺ができている敷地は選択から始める
                state = points.Count;
                // A site that already has links opens in Select; otherwise editing starts by
                // adding points, with state equal to the number of loaded points.
                opState = (links.Count > 0) ? State.Select : State.AddPoint;
                // Labels and drawing need the view transform, so they wait until tf exists.
                if (control.tf != null)
                {
                    updateLabels();
                    update();
                }
            }

            /// <summary>
            /// 座標の値が変わった時
            /// </summary>
            private void PointValueChanged(object sender, PropertyChangedEventArgs e)
            {
                CoordinateValueChanged();
            }
        }
        #endregion
    }
}

/*
 * Draws the figure onto the canvas and manages the view, the grid and snap settings, loading and
 * saving, and the switching between interaction modes. Rendering goes layer by layer into a
 * DrawingGroup that becomes the canvas background, while operations add their own overlays, such
 * as handles and rubber bands, as canvas children placed with conv. newOp replaces the current
 * operation and cancels the old one; subOp suspends it on BackOp together with the canvas
 * children. Operations apply edits through command objects, then raise dataChanged and redraw, and
 * cadDataChanged merges bursts of change notices into one render-priority redraw.
 */
using IxbeZo.Custom;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    public partial class CadView : UserControl
    {
        // 描画するレイヤーの順（下から）
        internal static readonly CadFigure.Layer[] drawLayers = new CadFigure.Layer[] {
            CadFigure.Layer.Back, CadFigure.Layer.Exterior, CadFigure.Layer.Floor, CadFigure.Layer.Wall,
            CadFigure.Layer.Wall_White, CadFigure.Layer.Joinery, CadFigure.Layer.Ceilling, CadFigure.Layer.Figure,
            CadFigure.Layer.Dimension, CadFigure.Layer.GuidLine,
        };

        // 表示フィルタ（ビットが立っている種類は通常表示、それ以外は灰色）。壁の白抜きとガイド線は立っている時だけ描く
        private int filter = FilterType.Guid.MaskBit() - 1;

        // 選択の変化を調べるための前回の選択
        private List<CadElement> lastSelect = new List<CadElement>();

        /// <summary>
        /// モジュール（グリッドの基本単位）
        /// </summary>
        public double Module
        {
            // Module and Grid are plain field access with no redraw; SetGrid and Open recompute
            // the grid and redraw themselves.
            get => module;
            set => module = value;
        }

        /// <summary>
        /// グリッドの間隔
        /// </summary>
        public double Grid
        {
            get => grid;
            set => grid = value;
        }

        /// <summary>
        /// 拡大率に合わせてグリッドの間隔を自動で決めるか
        /// </summary>
        public bool AutoGrid { get; set; }

        /// <summary>
        /// 表示フィルタ（FilterType.MaskBit() の組み合わせ）
        /// </summary>
        public int Filter
        {
            // The mask is only stored here and takes effect on the next redraw.
            get => filter;
            set => filter = value;
        }

        #region 表示
        /// <summary>
        /// 図面を描き直す。グリッド、図面要素、操作の表示をキャンバスの背景に描く
        /// </summary>
        public void redraw()
        {
            // Nothing can be drawn before a size change has produced a transform and a canvas
            // size.
            if (tf == null || size.IsEmpty)
            {
                return;
            }
            // imt is the inverse of the document-to-screen transform, so mag is the document
            // length of one screen pixel; at 4 pixels per unit mag is 0.25, and the 2*mag
            // selection pen is 0.5 units, i.e. 2 pixels.
            imt = tf.Value;
            imt.Invert();
            double mag = Math.Abs(imt.M11);
            Rect view = new Rect(size);

            DrawingGroup dg = new DrawingGroup();
            using (DrawingContext dc = dg.Open())
            {
                // Everything is clipped to the canvas rectangle, and the grid is drawn before the
                // document transform is pushed.
                dc.PushClip(new RectangleGeometry(view));
                drawGrid(dc);
                if (cad?.Figure != null)
                {
                    dc.PushTransform(tf);
                    // Elements of the wall-white and guide-line types are drawn only when their
                    // bit is set and are never greyed.
                    int ex = FilterType.KabeWhite.MaskBit() | FilterType.Guid.MaskBit();
                    // Layers form the outer loop, so an element on several layers is drawn once
                    // per matching layer, and a lower layer always lies beneath a higher one
                    // whatever the list order.
                    foreach (CadFigure.Layer layer in drawLayers)
                    {
                        // A copy of the list is iterated, so draw code that changes the figure
                        // cannot break the enumeration.
                        foreach (CadElement ce in cad.Figure.items.ToList())
                        {
                            if (!ce.visible || (ce.drawLayer & layer) == 0 || !(ce is ICadDrawable drawable))
                            {
                                continue;
                            }
                            // With guide lines filtered out, a guide line is still drawn in colour
                            // while GuidLineOp is current; any other type whose bit is clear is
                            // drawn grey.
                            int ft = drawable.getFilterType(layer);
                            if ((ft & filter) != 0 || (ft == FilterType.Guid.MaskBit() && CurOp is GuidLineOp))
                            {
                                drawable.draw(dc, mag, layer, cad);
                            }
                            else if ((ft & ex) == 0)
                            {
                                drawable.drawGray(dc, mag, layer, cad);
                            }
                        }
                    }
                    // 選択中の要素を縁取る
                    Pen selPen = new Pen(Brushes.Magenta, 2 * mag);
                    // The outline comes after all layers so it stays visible above every element.
                    foreach (CadElement ce in cad.Figure.SelectItems)
                    {
                        Geometry g = ce.getGeometry();
                        if (g != null)
                        {
                            dc.DrawGeometry(null, selPen, g);
                        }
                    }
                    // The operation's feedback is drawn in document coordinates, still under the
                    // transform.
                    CurOp?.draw(dc, mag);
                    dc.Pop();
                }
                // The cross and the viewDrawing callback come after the transform is popped, so
                // they draw in screen coordinates and receive tf and imt for conversion.
                drawCross(dc);
                viewDrawing?.Invoke(dc, view, tf, imt);
                dc.Pop();
            }
            // Viewbox and viewport both equal the canvas rectangle in absolute units with no
            // stretching, so one drawing unit maps to one canvas pixel from the top left.
            canvas.Background = new DrawingBrush(dg)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                TileMode = TileMode.None,
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = view,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = view,
            };
        }

        /// <summary>
        /// 表示範囲を変えた後に、操作・スナップの表示を合わせて描き直す
        /// </summary>
        private void viewChanged()
        {
            if (tf == null)
            {
                return;
            }
            // imt is refreshed before the operation and the snap are told about the new scale.
            imt = tf.Value;
            imt.Invert();
            CurOp?.scaleChanged();
            curSnap?.scaleChanged();
            redraw();
        }

        /// <summary>
        /// 図面全体（敷地入力中は敷地）が入るように表示する。図面が空なら表示範囲を使う
        /// </summary>
        public void showFit()
        {
            // An operation with its own extent takes priority over the figure's bound.
            Rect r = (CurOp is IViewBound vb) ? vb.getBound() : (cad?.Figure?.getBound() ?? Rect.Empty);
            // An empty bound, or one with neither width nor height, falls back to the current view
            // rectangle; a horizontal line with width only still counts.
            if (r.IsEmpty || (r.Width <= 0 && r.Height <= 0))
            {
                r = docViewRect;
            }
            // The margin is a tenth of the larger side, e.g. 200 for a 2000×1000 bound, and
            // viewChanged runs only when setView reports success.
            if (!r.IsEmpty && setView(r, Math.Max(r.Width, r.Height) * 0.1))
            {
                viewChanged();
            }
        }

        /// <summary>
        /// 画面上の位置 screenPos を動かさずに、倍率を newScale（図面1単位の画面ドット数）にする
        /// </summary>
        public void zoom(double newScale, Point screenPos)
        {
            if (tf == null || newScale <= 0)
            {
                return;
            }
            // The document point under the cursor is found with the old transform before the scale
            // changes.
            Point p = tf.Inverse.Transform(screenPos);
            // The new left edge lies screenPos.X/newScale units left of that point, so it stays
            // under the cursor; p=(500,300), screenPos=(100,50) and newScale 2 give a rect
            // starting at (450,275), and (500-450)*2=100, (300-275)*2=50.
            Rect r = new Rect(p.X - screenPos.X / newScale, p.Y - screenPos.Y / newScale,
                size.Width / newScale, size.Height / newScale);
            // Zero margin keeps the computed rectangle exactly.
            if (setView(r, 0))
            {
                viewChanged();
            }
        }

        /// <summary>
        /// キャンバスの大きさが変わった時。初めての時は図面全体を表示する
        /// </summary>
        private void canvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first size change is the one that creates the view, so it fits the whole figure;
            // later ones keep the same document area with the usual margin.
            bool first = tf == null;
            size = e.NewSize;
            if (first)
            {
                showFit();
            }
            else if (setView(docViewRect, viewMergin))
            {
                viewChanged();
            }
        }

        /// <summary>
        /// スクロールバーで表示範囲を動かす（値は表示範囲の左上の図面座標）
        /// </summary>
        private void scrollBarScroll(object sender, ScrollEventArgs e)
        {
            // Scrollbar values become the top left of the view in document coordinates, while the
            // size of docViewRect is kept.
            docViewRect.X = HscrollBar.Value;
            docViewRect.Y = VscrollBar.Value;
            if (setView(docViewRect, viewMergin))
            {
                viewChanged();
            }
        }

        /// <summary>
        /// ファイルのドロップ
        /// </summary>
        private void cadViewDrop(object sender, DragEventArgs e)
        {
            // Each dropped path is passed to the callback in turn, and drops that are not files
            // are ignored.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                foreach (string file in files)
                {
                    dragFileDelegate?.Invoke(file);
                }
            }
        }

        /// <summary>
        /// 右クリックを操作で使わなかった時に、操作のコンテキストメニューを開く
        /// </summary>
        private void canvasMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A right press already used by the operation sets this flag; it is cleared here so
            // only that one release skips the menu.
            if (CurOp.contextMenuHandled)
            {
                CurOp.contextMenuHandled = false;
                return;
            }
            // The menu is fetched only when the operation reports one is ready; SelectOp hands out
            // each menu once.
            if (CurOp is IContextMenu cm && cm.isMenuVisible())
            {
                ContextMenu menu = cm.contextMenu(sender);
                if (menu != null && menu.Items.Count > 0)
                {
                    cm.menuOpen(menu);
                    menu.PlacementTarget = canvas;
                    menu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// 十字カーソルの表示
        /// </summary>
        public void crossCursor(bool show)
        {
            // Null removes the local cursor so the inherited one applies again.
            canvas.Cursor = show ? Cursors.Cross : null;
        }
        #endregion

        #region グリッドとスナップ
        /// <summary>
        /// モジュールの分割数を設定する（グリッド間隔はモジュール÷分割数）
        /// </summary>
        public void SetGrid(int gridNumber)
        {
            // The division count is stored in the document settings, which Open reads back.
            if (cad != null)
            {
                cad.CadSetting.GridNumber = gridNumber;
            }
            // A module of 900 with gridNumber 3 gives a grid of 300, and the divide snap gets the
            // same count.
            grid = module / gridNumber;
            divideSnap.Div = gridNumber;
            redraw();
        }

        /// <summary>
        /// 柱肌スナップを壁の分割に戻す
        /// </summary>
        public void SnapWall()
        {
            // Without the main view model there is no chosen snap type to go back to.
            if (mainVM == null)
            {
                return;
            }
            SetSnap(mainVM.SnapValue);
            curSnap?.init();
        }

        /// <summary>
        /// 柱肌スナップ：始点を入力した後は、分割スナップを壁の端からの移動先点にする
        /// </summary>
        public void SnapWallEp(LocationSubOp op)
        {
            // Only while divide snap is chosen; the current snap's markers are terminated before
            // the relative snap takes over.
            if (mainVM?.SnapValue != SnapType.Divide)
            {
                return;
            }
            curSnap?.term();
            curSnap = relativeSnap;
            curSnap.init();
        }
        #endregion

        #region 図面データ
        /// <summary>
        /// 図面データが変わった時（続けて変わってもまとめて一度描き直す）
        /// </summary>
        private void cadDataChanged()
        {
            // While a redraw is already queued, further notices are dropped.
            if (redrawflag)
            {
                return;
            }
            redrawflag = true;
            // The redraw is queued on the dispatcher at render priority instead of running inside
            // each notice.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is cleared before drawing, so a change raised during redraw queues
                // another pass.
                redrawflag = false;
                redraw();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// 要素の中の部屋
        /// </summary>
        private IEnumerable<CadRoom> enumRoom(List<CadElement> list)
        {
            return list.OfType<CadRoom>();
        }

        /// <summary>
        /// 部屋を壁から壁への折れ線で二つに分ける。分けた部屋を図面に加える（元の部屋は呼び出し側で消す）
        /// </summary>
        /// <param name="room">分ける部屋</param>
        /// <param name="pos">分割線（始点と終点は床の辺の上）</param>
        /// <returns>分けられたか</returns>
        private bool divideRoom(CadRoom room, List<Point> pos)
        {
            // The split uses the floor outline; a room without floor geometry, or a line of fewer
            // than two points, cannot be divided.
            CadGeometry cg = room.getFloor()?.getCadGeometry();
            if (cg == null || pos.Count < 2)
            {
                return false;
            }
            int n = cg.Points.Count;
            // i1 and i2 are treated as the edges holding the two ends: the new end points take
            // those edges' stroke settings, and the walks start at the point after them.
            int i1 = cg.nearIndex(pos[0], CadDoc.tolerance);
            int i2 = cg.nearIndex(pos[pos.Count - 1], CadDoc.tolerance);
            // 円弧の辺は分けない
            if (i1 < 0 || i2 < 0 || !(cg.Points[i1] is GeomPoint) || !(cg.Points[i2] is GeomPoint))
            {
                return false;
            }
            // 同じ辺の上で終わる時は、始点に近い方を先の点とする
            if (i1 == i2 && CadCom.dist2(cg.Points[i1].Point, pos[0]) > CadCom.dist2(cg.Points[i1].Point, pos[pos.Count - 1]))
            {
                // Reversing makes pos[0] the end nearer the edge's start point, so piece a becomes
                // the pocket between the line and that edge alone, and piece b takes the rest of
                // the outline.
                pos = Enumerable.Reverse(pos).ToList();
            }

            // 一つ目：始点 → 終点の辺まで床の点 → 終点 → 分割線を戻る
            List<CadGeom> a = new List<CadGeom>();
            // Piece a starts at the line's start, walks the floor from the point after i1 through
            // i2 (no points when both ends share an edge), then goes back along the line to
            // pos[1]; a square P0..P3 cut from edge 0 to edge 2 by [s,e] gives a = s,P1,P2,e.
            a.Add(new GeomPoint() { Point = pos[0], isStroked = cg.Points[i1].isStroked, strokeType = cg.Points[i1].strokeType });
            for (int i = cg.nextIndex(i1); i != cg.nextIndex(i2) && i1 != i2; i = cg.nextIndex(i))
            {
                a.Add(cg.Points[i].Clone());
            }
            for (int i = pos.Count - 1; i > 0; i--)
            {
                // Points along the dividing line get default stroke settings.
                a.Add(new GeomPoint() { Point = pos[i] });
            }
            // 二つ目：終点 → 始点の辺まで床の点 → 始点 → 分割線を進む
            List<CadGeom> b = new List<CadGeom>();
            // Piece b mirrors a: from the line's end, through the floor points after i2 up to and
            // including i1, then along the line from pos[0] to the point before the end; the
            // square example gives b = e,P3,P0,s.
            b.Add(new GeomPoint() { Point = pos[pos.Count - 1], isStroked = cg.Points[i2].isStroked, strokeType = cg.Points[i2].strokeType });
            int j = cg.nextIndex(i2);
            // k bounds the walk to n points, and the k==0 test lets it start when next(i2) equals
            // next(i1), i.e. when both ends share one edge and b has to take the whole outline.
            for (int k = 0; k < n && (j != cg.nextIndex(i1) || k == 0); k++, j = cg.nextIndex(j))
            {
                b.Add(cg.Points[j].Clone());
            }
            for (int i = 0; i < pos.Count - 1; i++)
            {
                b.Add(new GeomPoint() { Point = pos[i] });
            }

            List<CadGeometry> geos = new List<CadGeometry> { new CadGeometry(a, true), new CadGeometry(b, true) };
            // If either piece has practically no area, for instance for a line running along an
            // edge, nothing is added and the caller keeps the room.
            if (geos.Any(g => Math.Abs(g.area()) <= CadDoc.tolerance))
            {
                return false;
            }
            foreach (CadGeometry geo in geos)
            {
                // Each piece becomes a clone of the room, so its other settings carry over; only
                // the floor outline is replaced, normalized and given wall attributes on every
                // edge.
                CadRoom newRoom = (CadRoom)room.clone();
                CadDraws floor = newRoom.getFloor();
                floor.geo = geo;
                floor.geo.NormalizePoints();
                CadDraws.AddAllWallAttr(floor);
                newRoom.modified();
                add_cad(newRoom);
            }
            return true;
        }

        /// <summary>
        /// 背景（下絵）の画像があるか
        /// </summary>
        public bool existsBackPicture()
        {
            // The layer value is compared as a whole, so an element whose drawLayer combines Back
            // with other flags does not count.
            return cad?.Figure?.items.Any(x => x.drawLayer == CadFigure.Layer.Back) ?? false;
        }

        /// <summary>
        /// 選択中の要素を一番上に描く
        /// </summary>
        public void OrderTopFromMain()
        {
            orderSelected("最前面へ移動", true);
        }

        /// <summary>
        /// 選択中の要素を一番下に描く
        /// </summary>
        public void OrderBottomFromMain()
        {
            orderSelected("最背面へ移動", false);
        }

        // 選択中の要素を描く順の最後（top）または最初に移す
        private void orderSelected(string message, bool top)
        {
            CadFigure fig = cad.Figure;
            if (fig.SelectItems.Count == 0)
            {
                return;
            }
            // The reorder runs inside a command so it can be undone, and the selected elements
            // keep their relative order; A,B,C,D with B and D selected become A,C,B,D for top and
            // B,D,A,C for bottom.
            new CadOrderCommand(message, fig, () =>
            {
                List<CadElement> list = fig.items.Where(x => fig.SelectItems.Contains(x)).ToList();
                list.ForEach(x => fig.items.Remove(x));
                fig.items.InsertRange(top ? fig.items.Count : 0, list);
            }).invoke();
            dataChanged?.Invoke();
            redraw();
        }

        /// <summary>
        /// 備品の編集の準備。選択している備品一つの図形を「備品」の図面にする
        /// </summary>
        /// <returns>編集する備品（備品を一つだけ選択していなければnull）</returns>
        public CadBihin setupBihinFigure()
        {
            // Requires exactly one selected element, and it must be a CadBihin that carries its
            // own figure.
            if (cad?.SelectItems == null || cad.SelectItems.Count != 1 || !(cad.SelectItems[0] is CadBihin bihin) || bihin.figure == null)
            {
                return null;
            }
            // 備品の図形の要素をそのまま編集する
            cad.figures[cad.getFigure("備品")].items = bihin.figure.items;
            return bihin;
        }

        /// <summary>
        /// 入力中の備品のサイズを変える
        /// </summary>
        public void changeBihinSize(int width, int height)
        {
            bihinSizeChanged?.Invoke(width, height);
        }
        #endregion

        #region 操作の切り替え
        /// <summary>
        /// サブ操作の途中か（Escで選択に戻る）
        /// </summary>
        private bool isSpecialOp()
        {
            return BackOp.Count > 0;
        }

        /// <summary>
        /// 操作を切り替える。中断していた操作は捨て、今の操作は中止して後始末をする
        /// </summary>
        public void newOp(BaseOp op)
        {
            // 部品・敷地の編集中は許された操作だけ
            if (groupOp != null && !(op is NoOp) && !groupOp.canExecutable(op))
            {
                // While a part or the site is being edited, any operation the group operation does
                // not allow becomes selection instead; NoOp is always let through.
                op = new SelectOp(this);
            }
            BaseOp old = CurOp;
            // Suspended operations on the stack are dropped without being resumed.
            BackOp.Clear();
            // CurOp changes before the old operation is finished, so an operation that compares
            // CurOp with itself in finish only does its own cleanup here.
            CurOp = op;
            // Starting the same instance again does not cancel it.
            if (old != null && old != op)
            {
                old.finish(OpStatus.Cancel);
            }
            startOp();
        }

        /// <summary>
        /// 今の操作を中断してサブ操作を始める。サブ操作が終わると元の操作に戻る
        /// </summary>
        private void subOp(Func<BaseOp> create)
        {
            // 分割スナップの印は中断する操作の表示と一緒に覚えない（戻した時に残ってしまう）
            (curSnap as SnapDivide)?.term();
            // The current canvas children, including the suspended operation's overlays, are saved
            // with it so they can be put back when it resumes.
            BackupOp backup = new BackupOp() { opObj = CurOp, elements = canvas.Children.Cast<UIElement>().ToList() };
            // The new operation is created after the snapshot, so whatever its constructor adds to
            // the canvas is not part of the saved state.
            BaseOp op = create();
            BackOp.Push(backup);
            CurOp = op;
            startOp();
        }

        // 新しい操作の表示を合わせる
        private void startOp()
        {
            // The first operation creates a snap from the main view model's choice, or grid snap
            // when there is none.
            if (curSnap == null)
            {
                SetSnap(mainVM?.SnapValue ?? SnapType.Grid);
            }
            // Terminating and reinitializing the snap clears markers left by the previous
            // operation.
            curSnap?.term();
            curSnap?.init();
            if (tf != null)
            {
                // Scale-dependent overlays are laid out only once a transform exists.
                CurOp.scaleChanged();
            }
            redraw();
            changeStateCallback?.Invoke();
        }

        /// <summary>
        /// 選択操作にする
        /// </summary>
        public void selectOp()
        {
            newOp(new SelectOp(this));
        }

        /// <summary>
        /// 何もしない操作にする
        /// </summary>
        public void noOp()
        {
            newOp(new NoOp(this));
        }

        public bool isSelectOp()
        {
            return CurOp is SelectOp;
        }

        private bool isPrintSelectOp()
        {
            return CurOp is PrintSelectOp;
        }

        /// <summary>
        /// ガイド線の編集を今の入力の途中で始める
        /// </summary>
        public void guidLineOp(GuidLineControllerViewModel vm)
        {
            // Without this check a second copy of the guide-line editor would be suspended on top
            // of the first.
            if (CurOp is GuidLineOp)
            {
                return;
            }
            subOp(() => new GuidLineOp(this, vm));
        }

        /// <summary>
        /// 中断している操作（ガイド線の編集など）を終えて、元の入力に戻る
        /// </summary>
        public void inputInit()
        {
            // Suspended operations are resumed one level at a time until the original input is
            // current again.
            while (BackOp.Count > 0)
            {
                back_op();
            }
            curSnap?.term();
            curSnap?.init();
            redraw();
        }

        /// <summary>
        /// 編集の種類（メイン・部品・敷地）を切り替える。前の種類の終了処理、新しい種類の開始処理を呼ぶ
        /// </summary>
        public void newGroupOp(ControlOp op)
        {
            // groupOp is switched before the old term runs, and the new init runs after it; either
            // may be null.
            ControlOp old = groupOp;
            groupOp = op;
            old?.term?.Invoke();
            groupOp?.init?.Invoke();
            if (tf != null)
            {
                // Same scale refresh as startOp, done only once a transform exists.
                CurOp.scaleChanged();
            }
            redraw();
        }

        /// <summary>
        /// マウスボタンを離した後、選択が変わっていれば知らせる
        /// </summary>
        private void selectCheck()
        {
            List<CadElement> sel = cad?.SelectItems;
            // The comparison goes by element and order, so a reordered selection counts as a
            // change; lastSelect is a copy, so later edits to the live list cannot hide a change.
            if (sel == null || sel.SequenceEqual(lastSelect))
            {
                return;
            }
            lastSelect = new List<CadElement>(sel);
            changeStateCallback?.Invoke();
        }
        #endregion

        #region ファイル
        /// <summary>
        /// 図面をファイル（XML）に保存する
        /// </summary>
        /// <param name="path">保存先</param>
        /// <param name="auto">自動保存か（自動保存では保存先を覚えない）</param>
        public void Save(string path, bool auto = false)
        {
            // An auto-save writes the file but leaves the remembered path alone, so a later plain
            // save still goes to the chosen file.
            writeCadDoc(path);
            if (!auto)
            {
                cad.SavedFullPath = path;
            }
        }

        /// <summary>
        /// アップロード用に図面を画像出力と同じ画像にして、設定の大きさと形式でファイルに書く（印刷の設定は呼び出し側でCadSettingに入れてある）
        /// </summary>
        public void Save4ielove(string path, SettingImage setting)
        {
            MainWindow.WriteImage(this, path, (ImageType)setting.File_format, new Size(setting.Size_width, setting.Size_height), (ImageEffectType)setting.Effect_style);
        }

        private void writeCadDoc(string path)
        {
            // UTF-8 without a byte-order mark, overwriting any existing file.
            using (StreamWriter sw = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                new XmlSerializer(typeof(CadDoc)).Serialize(sw, cad);
            }
        }

        /// <summary>
        /// 図面ファイル（XML）を開いて表示する. 旧形式の図面（.mdz）は読み込んで新しい図面に変換する
        /// </summary>
        public void Open(string path)
        {
            CadDoc doc;
            // The extension is compared case-insensitively, so .MDZ is converted too.
            if (System.IO.Path.GetExtension(path).ToLowerInvariant() == ".mdz")
            {
                doc = new CadDoc(null);
                ESZConverter oldDoc = new ESZConverter();
                oldDoc.ZumenLoad(path);
                // The wall width comes from the new document's default settings before conversion.
                oldDoc.gKabeW = (int)doc.CadSetting.KabeSize;
                oldDoc.getCadDoc(doc);
            }
            else
            {
                using (StreamReader sr = new StreamReader(path, new UTF8Encoding(false)))
                {
                    doc = (CadDoc)new XmlSerializer(typeof(CadDoc)).Deserialize(sr);
                }
                // After deserialization the figure is set up, and the document is marked as saved
                // at this path.
                doc.setFigure();
                doc.SavedFullPath = path;
                doc.SetSavedFlag();
            }
            AppStorage.Instance.CadSetting = doc.CadSetting;
            Cad = doc;
            Module = doc.CadSetting.Module;
            // Math.Max guards against a stored count of 0 or less; a module of 900 with GridNumber
            // 0 uses 1, so the grid equals the module.
            grid = module / Math.Max(1, doc.CadSetting.GridNumber);
            divideSnap.Div = Math.Max(1, doc.CadSetting.GridNumber);
            // Selection mode starts before fitting, so the fit sees the new operation rather than
            // the one used with the old document.
            selectOp();
            showFit();
        }
        #endregion

        #region 何もしない操作
        private class NoOp : BaseOp
        {
            public override string Name => "";

            public NoOp(CadView control) : base(control)
            {
                Guide("");
            }
        }
        #endregion

        /// <summary>
        /// 頂点を持つ要素の形（部屋は床の形）
        /// </summary>
        private static CadGeometry geometryOf(CadElement ce)
        {
            // Elements with their own geometry come first; otherwise a room supplies the geometry
            // from getCadGeometry, and anything else yields null.
            return (ce is ICadGeometry g) ? g.getCadGeometry() : (ce as CadRoom)?.getCadGeometry();
        }

        #region 範囲選択のラバーバンドを持つ操作
        private abstract class AreaSelectOp : BaseOp
        {
            /// <summary>
            /// A dashed rectangle in screen space, hidden until showRect and never hit-tested, so
            /// it does not take mouse events.
            /// </summary>
            private Polygon rubberRect = new Polygon()
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection() { 2, 2 },
                IsHitTestVisible = false,
                Visibility = Visibility.Hidden
            };

            protected AreaSelectOp(CadView control) : base(control)
            {
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                // Added to the canvas whenever the view is attached; each operation owns its own
                // instance.
                control.canvas.Children.Add(rubberRect);
            }

            protected void showRect(Rect r)
            {
                // Document corners are converted to screen points, so the rectangle matches the
                // figure at any zoom.
                rubberRect.Points = new PointCollection() { conv(r.TopLeft), conv(r.TopRight), conv(r.BottomRight), conv(r.BottomLeft) };
                rubberRect.Visibility = Visibility.Visible;
            }

            protected void hideRect()
            {
                rubberRect.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region 選択操作
        /// <summary>
        /// 選択：クリック・範囲で選ぶ。選んだ要素をドラッグで移動（Ctrlで複写）、頂点のハンドルで点を動かす
        /// </summary>
        private class SelectOp : AreaSelectOp, IContextMenu
        {
            public override string Name => "選択";

            /// <summary>
            /// Set on button down and read on drag and release; every release returns to
            /// STATE_NONE.
            /// </summary>
            private const int STATE_NONE = 0;       // 何もしていない
            private const int STATE_AREA = 1;       // 範囲選択中
            private const int STATE_MOVE = 2;       // 移動中
            private const int STATE_HANDLE = 3;     // 頂点の移動中
            private int state = STATE_NONE;

            // ボタンを押した位置（範囲は生の位置、移動はスナップ後の位置）
            private Point start;
            /// <summary>
            /// Ctrl or Shift at press time adds to the selection instead of replacing it.
            /// </summary>
            private bool addMode;

            /// <summary>
            /// One handle per vertex of a single selected element, rebuilt after each change.
            /// </summary>
            private List<HandlePoint> handles = new List<HandlePoint>();
            private HandlePoint curHandle;

            // 右クリックした選択中の要素のメニュー
            private ContextMenu menu;

            public SelectOp(CadView control) : base(control)
            {
                changeView(control);
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                // Removing before adding keeps one subscription even when changeView runs more
                // than once.
                control.canvas.KeyDown -= keyDown;
                control.canvas.KeyDown += keyDown;
                setHandles();
                Guide("左クリック：選択、ドラッグ：範囲選択・移動（Ctrl：追加選択・複写）、右クリック：選択解除（選択中の要素の上：メニュー）");
            }

            /// <summary>
            /// 選択中の要素を矢印キーで平行移動する
            /// </summary>
            private void keyDown(object sender, KeyEventArgs e)
            {
                // The handler stays attached while the operation is suspended, so it ignores keys
                // unless this operation is current.
                if (control.CurOp != this || control.cad.Figure.SelectItems.Count == 0)
                {
                    return;
                }
                if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                {
                    control.ParallelMove(Name, e.Key);
                    setHandles();
                    e.Handled = true;
                }
            }

            /// <summary>
            /// 一つだけ選択している要素の頂点にハンドルを置く
            /// </summary>
            private void setHandles()
            {
                // Old handles are always removed first, so no selection, several selected elements
                // or an element without vertices leaves none on screen.
                handles.ForEach(h => control.canvas.Children.Remove(h));
                handles.Clear();
                List<CadElement> sel = control.cad?.Figure?.SelectItems;
                if (control.tf == null || sel == null || sel.Count != 1)
                {
                    return;
                }
                CadGeometry cg = geometryOf(sel[0]);
                if (cg == null)
                {
                    return;
                }
                for (int i = 0; i < cg.Points.Count; i++)
                {
                    // Each handle carries its element and vertex index so a drag can write the new
                    // point back.
                    HandlePoint h = new HandlePoint()
                    {
                        Form = HandlePoint.FormType.Rect,
                        Width = 8,
                        Height = 8,
                        Stroke = Brushes.Blue,
                        Fill = Brushes.White,
                        StrokeThickness = 1.3,
                        IsHitTestVisible = false,
                        type = HandlePoint.HandleType.Point,
                        index = i,
                        ce = sel[0],
                        Point = cg.Points[i].Point,
                    };
                    placeHandle(h, h.Point);
                    handles.Add(h);
                    control.canvas.Children.Add(h);
                }
            }

            private void placeHandle(HandlePoint h, Point p)
            {
                Point sp = conv(p);
                // Centred on the point: an 8-pixel handle is shifted 4 pixels left and up.
                Canvas.SetLeft(h, sp.X - h.Width / 2);
                Canvas.SetTop(h, sp.Y - h.Height / 2);
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                menu = null;
                addMode = pressCtrl() || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                // Handles take priority over selection: a press on one starts a vertex drag from
                // the snapped position.
                curHandle = handles.FirstOrDefault(h => h.isClicked(orgmouse.X, orgmouse.Y, control.tf.Value.M11));
                if (curHandle != null)
                {
                    state = STATE_HANDLE;
                    start = Mouse;
                    return;
                }
                CadFigure fig = control.cad.Figure;
                // Ten screen pixels in document units; at 2 pixels per unit imt.M11 is 0.5 and the
                // tolerance is 5.
                double tol = 10 * control.imt.M11;
                // The staircase part is captured before select_cad can change it.
                CadKaidan kaidan = fig.SelectItems.FirstOrDefault() as CadKaidan;
                int part = kaidan?.PartIndex ?? -1;
                // Pressing on an element already selected moves the whole selection without
                // reselecting; in add mode the click always goes to select_cad.
                bool onSelected = !addMode && fig.SelectItems.Any(ce => ce.Select(orgmouse, tol));
                if (onSelected || control.select_cad(orgmouse, addMode))
                {
                    state = STATE_MOVE;
                    start = Mouse;
                }
                else
                {
                    state = STATE_AREA;
                    start = orgmouse;
                }
                // 選択中のままの階段の別の部分を指した時は、パネルをその部分にする（部分を外した時は元の部分のまま）
                if (kaidan != null && kaidan.isSelected)
                {
                    // If the press left PartIndex negative, the previous part is restored; a
                    // different part refreshes the panel.
                    if (kaidan.PartIndex < 0) kaidan.PartIndex = part;
                    else if (kaidan.PartIndex != part) control.changeStateCallback?.Invoke();
                }
                setHandles();
            }

            public override void leftDrag()
            {
                base.leftDrag();
                switch (state)
                {
                    case STATE_AREA:
                        showRect(new Rect(start, orgmouse));
                        break;
                    case STATE_MOVE:
                        {
                            // During a move only the selection's bound is shown, offset by the
                            // snapped drag; the elements change on release.
                            Rect r = control.selectedBound();
                            if (!r.IsEmpty)
                            {
                                r.Offset(Mouse - start);
                                showRect(r);
                            }
                            break;
                        }
                    case STATE_HANDLE:
                        // The dragged handle follows the snapped mouse.
                        placeHandle(curHandle, Mouse);
                        break;
                }
            }

            public override void leftButtonUp()
            {
                base.leftButtonUp();
                CadFigure fig = control.cad.Figure;
                switch (state)
                {
                    case STATE_AREA:
                        {
                            Rect r = new Rect(start, orgmouse);
                            // A click without a drag, with zero width and height, is not an area
                            // selection.
                            if (r.Width > 0 || r.Height > 0)
                            {
                                control.select_cad(r, addMode);
                            }
                            break;
                        }
                    case STATE_MOVE:
                        {
                            Vector v = Mouse - start;
                            // A zero-length move records nothing.
                            if (v.Length > 0 && fig.SelectItems.Count > 0)
                            {
                                Matrix mt = Matrix.Identity;
                                mt.Translate(v.X, v.Y);
                                // Ctrl is checked at release, so the same drag copies or moves
                                // depending on the key held when the button is let go.
                                if (pressCtrl())
                                {
                                    new CopyTransformCommand(Name, fig, mt).invoke();
                                }
                                else
                                {
                                    // One command moves the whole selection, translating every
                                    // drawable item inside it by the same vector.
                                    new ModifyCadGeometryCommand(Name, fig,
                                        () => CadFigure.allDrawableItems(fig.SelectItems, ce => ce.transform(mt)),
                                        fig.SelectItems).invoke();
                                }
                                control.dataChanged?.Invoke();
                            }
                            break;
                        }
                    case STATE_HANDLE:
                        {
                            HandlePoint h = curHandle;
                            Point np = Mouse;
                            if (np != h.Point)
                            {
                                new ModifyCadGeometryCommand(Name, fig, () =>
                                {
                                    // The vertex gets the snapped release point, and the element
                                    // is flagged as changed.
                                    geometryOf(h.ce).Points[h.index].Point = np;
                                    h.ce.modified();
                                }, h.ce).invoke();
                                control.dataChanged?.Invoke();
                            }
                            break;
                        }
                }
                // Whatever happened, the state resets and the handles are rebuilt from the new
                // selection.
                state = STATE_NONE;
                curHandle = null;
                hideRect();
                setHandles();
                control.redraw();
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // 選択中の要素の上で、その要素の操作があればメニューを開き、他では選択を解除する（部品・敷地の編集中はメニューなし）
                double tol = 10 * control.imt.M11;
                // Uses the same hit tolerance as leftButtonDown; while a part or the site is
                // edited no element is picked, so the menu stays empty and the selection is
                // cleared.
                CadElement ce = control.groupOp?.groudId() > 0 ? null : control.cad.Figure.SelectItems.FirstOrDefault(x => x.Select(orgmouse, tol));
                menu = new ContextMenu();
                // 部屋は部屋分割と角丸め、線は角丸め（クリックに近い頂点）、建具は建具変更
                if (ce is CadRoom room)
                {
                    addMenu("部屋分割", () => new DivideRoomOp(control, room));
                }
                // 部屋の頂点は床の形にある
                CadElement shape = ce is CadRoom r ? r.getFloor() : ce as CadLine;
                // nearVertex gives -1 when no vertex is near the click, and then no fillet entry
                // is offered.
                int index = (shape as ICadGeometry)?.getCadGeometry()?.nearVertex(orgmouse) ?? -1;
                if (index >= 0)
                {
                    addMenu("角丸め", () => new FilletOp(control, shape, index));
                }
                if (ce is CadTategu tategu)
                {
                    addMenu("建具変更", () => new TateguRelocateOp(control, tategu));
                }
                // An empty menu means a plain right click: the selection is cleared and no menu
                // appears on release.
                if (menu.Items.Count == 0)
                {
                    menu = null;
                    control.cad.Figure.deselect();
                    setHandles();
                }
            }

            // 項目を選ぶと操作を選択の途中に始める（終わると選択に戻る）
            private void addMenu(string header, Func<BaseOp> create)
            {
                MenuItem item = new MenuItem() { Header = header };
                // The chosen operation runs as a sub-operation, so selection resumes when it ends.
                item.Click += (s, e) => control.subOp(create);
                menu.Items.Add(item);
            }

            public bool isMenuVisible()
            {
                return menu != null;
            }

            /// <summary>
            /// 右クリックで作ったメニューを一度だけ返す
            /// </summary>
            public ContextMenu contextMenu(object source)
            {
                // The menu is handed out once and forgotten, so a release without a new press
                // shows nothing.
                ContextMenu cm = menu;
                menu = null;
                return cm;
            }

            /// <summary>
            /// Nothing needs preparing before the menu opens.
            /// </summary>
            public void menuOpen(ContextMenu cm)
            {
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                // Handles sit in screen coordinates and must move when the scale changes.
                setHandles();
            }

            public override void finish(OpStatus status)
            {
                // The key handler and handles are removed whether or not this operation is still
                // current.
                control.canvas.KeyDown -= keyDown;
                handles.ForEach(h => control.canvas.Children.Remove(h));
                handles.Clear();
                // 中断から戻った後に呼ばれた時は後始末だけ
                if (control.CurOp == this)
                {
                    base.finish(status);
                }
            }
        }
        #endregion

        #region 点移動操作
        /// <summary>
        /// 点移動：要素の頂点をクリック・範囲で選び、ドラッグで動かす
        /// </summary>
        private class PointMoveOp : AreaSelectOp
        {
            public override string Name => "点移動";

            private int state;          // 0:なし 1:範囲選択中 2:移動中
            private Point start;

            /// <summary>
            /// Screen marks for the vertices chosen in the figure's ListOfPoints.
            /// </summary>
            private List<HandlePoint> marks = new List<HandlePoint>();

            public PointMoveOp(CadView control) : base(control)
            {
                changeView(control);
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                updateMarks();
                Guide("左クリック・ドラッグ：点の選択（Ctrl：追加）、選択した点をドラッグ：移動、右クリック：選択解除");
            }

            // 選んだ点を図面の点移動の選択に加える
            private void addPoint(CadElement ce, CadGeom p)
            {
                // Points are grouped per element in the figure's list, with a new entry for an
                // element seen the first time; a vertex already chosen is not added twice.
                List<PointsOfCadElement> list = control.cad.Figure.ListOfPoints;
                PointsOfCadElement pce = list.FirstOrDefault(x => x.ce == ce);
                if (pce == null)
                {
                    pce = new PointsOfCadElement() { ce = ce };
                    list.Add(pce);
                }
                if (!pce.lcg.Contains(p))
                {
                    pce.lcg.Add(p);
                }
            }

            // 条件に合う頂点を選ぶ
            private bool selectPoints(Func<Point, bool> hit)
            {
                bool found = false;
                // Only visible elements are searched, and every matching vertex of every element
                // is chosen, so coincident vertices of neighbouring elements move together.
                foreach (CadElement ce in control.cad.Figure.items.Where(x => x.visible))
                {
                    CadGeometry cg = geometryOf(ce);
                    if (cg == null)
                    {
                        continue;
                    }
                    foreach (CadGeom p in cg.Points.Where(x => hit(x.Point)))
                    {
                        addPoint(ce, p);
                        found = true;
                    }
                }
                return found;
            }

            private void updateMarks()
            {
                marks.ForEach(m => control.canvas.Children.Remove(m));
                marks.Clear();
                // Without a transform there are no screen positions, so marks wait for
                // scaleChanged.
                if (control.tf == null)
                {
                    return;
                }
                foreach (CadGeom p in control.cad.Figure.ListOfPoints.SelectMany(x => x.lcg))
                {
                    HandlePoint h = new HandlePoint()
                    {
                        Form = HandlePoint.FormType.Circle,
                        Width = 8,
                        Height = 8,
                        Stroke = Brushes.Magenta,
                        Fill = Brushes.Magenta,
                        IsHitTestVisible = false,
                        Point = p.Point,
                    };
                    Point sp = conv(p.Point);
                    Canvas.SetLeft(h, sp.X - 4);
                    Canvas.SetTop(h, sp.Y - 4);
                    marks.Add(h);
                    control.canvas.Children.Add(h);
                }
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                double mag = control.tf.Value.M11;
                // Pressing on an existing mark moves the whole chosen set without changing it.
                if (marks.Any(m => m.isClicked(orgmouse.X, orgmouse.Y, mag)))
                {
                    state = 2;
                    start = Mouse;
                    return;
                }
                // Without Ctrl a new press starts a fresh point selection.
                if (!pressCtrl())
                {
                    control.cad.Figure.ListOfPoints = new List<PointsOfCadElement>();
                }
                // Five screen pixels in document units using tf's scale; at 2 pixels per unit the
                // tolerance is 2.5.
                double tol = 5 / mag;
                if (selectPoints(p => CadCom.dist(p, orgmouse) <= tol))
                {
                    state = 2;
                    start = Mouse;
                }
                else
                {
                    state = 1;
                    start = orgmouse;
                }
                updateMarks();
            }

            public override void leftDrag()
            {
                base.leftDrag();
                if (state == 1)
                {
                    showRect(new Rect(start, orgmouse));
                }
                else if (state == 2)
                {
                    // The snapped drag becomes a screen offset applied to each mark's stored
                    // position, since the vertices themselves move only on release.
                    Vector v = conv(Mouse) - conv(start);
                    foreach (HandlePoint m in marks)
                    {
                        Point sp = conv(m.Point) + v;
                        Canvas.SetLeft(m, sp.X - 4);
                        Canvas.SetTop(m, sp.Y - 4);
                    }
                }
            }

            public override void leftButtonUp()
            {
                base.leftButtonUp();
                CadFigure fig = control.cad.Figure;
                if (state == 1)
                {
                    Rect r = new Rect(start, orgmouse);
                    // Vertices inside the rectangle are added; the list was already emptied on
                    // press unless Ctrl was held.
                    selectPoints(p => r.Contains(p));
                }
                else if (state == 2)
                {
                    Vector v = Mouse - start;
                    List<PointsOfCadElement> list = fig.ListOfPoints;
                    // A zero move or an empty choice records nothing.
                    if (v.Length > 0 && list.Count > 0)
                    {
                        new ModifyCadGeometryCommand(Name, fig, () =>
                        {
                            foreach (PointsOfCadElement pce in list)
                            {
                                // The chosen CadGeom objects are the elements' own vertices, so
                                // shifting them edits the elements in place, and each element is
                                // flagged as changed.
                                pce.lcg.ForEach(p => p.Point += v);
                                pce.ce.modified();
                            }
                        }, list.Select(x => x.ce).ToList()).invoke();
                        control.dataChanged?.Invoke();
                    }
                }
                state = 0;
                hideRect();
                updateMarks();
                control.redraw();
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
                // A right click simply drops the point selection.
                control.cad.Figure.ListOfPoints = new List<PointsOfCadElement>();
                updateMarks();
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                updateMarks();
            }
        }
        #endregion

        #region 印刷範囲の選択操作
        /// <summary>
        /// 印刷範囲の選択：矩形の中の要素を選ぶ（選んだ範囲は selectedBound()）
        /// </summary>
        private class PrintSelectOp : BaseRectOp
        {
            public override string Name => "印刷範囲選択";

            public PrintSelectOp(CadView control) : base(control)
            {
            }

            public override bool storeData()
            {
                // The rectangle is set first, and the elements inside it then replace the
                // selection that defines the print area.
                setRect();
                control.select_cad(rect, false);
                control.redraw();
                return true;
            }

            public override void rightButtonDown()
            {
                // With state 0 a right click also clears the selection before the base class
                // handles it.
                if (state == 0)
                {
                    control.cad.Figure.deselect();
                    control.redraw();
                }
                base.rightButtonDown();
            }
        }
        #endregion

        #region ガイド線の編集
        /// <summary>
        /// ガイド線：描画（２点）、コピー（間隔・角度）、壁からの作成、全削除
        /// </summary>
        private class GuidLineOp : BaseOp
        {
            public override string Name => "ガイド線";

            private GuidLineControllerViewModel vm;
            private int state;
            /// <summary>
            /// Start of the line being drawn, meaningful only while state is 1.
            /// </summary>
            private Point sp;

            private Line rubberLine = new Line()
            {
                Stroke = Brushes.DeepSkyBlue,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection() { 4, 2 },
                IsHitTestVisible = false,
                Visibility = Visibility.Hidden
            };

            public GuidLineOp(CadView control, GuidLineControllerViewModel vm) : base(control)
            {
                this.vm = vm;
                // The view model's buttons are bound to this operation until finish; a mode change
                // drops a half-drawn line.
                vm.kabeGuidButtonClick = btn => makeKabeGuid();
                vm.allDeleteButtonClick = btn => allDelete();
                vm.changeModeGuidLine = mode => { state = 0; updateRubber(); };
                changeView(control);
            }

            public override void changeView(CadView control)
            {
                base.changeView(control);
                control.canvas.Children.Add(rubberLine);
                // Attaching the view again restarts any line in progress.
                state = 0;
                updateRubber();
            }

            // ガイド線を作る
            private CadLine newGuid(Point p0, Point p1)
            {
                CadLine l = new CadLine();
                l.drawLayer = CadFigure.Layer.GuidLine;
                l.selectLayer = l.drawLayer;
                // An open two-point line on the guide layer, selectable only on that layer.
                l.geo = new CadGeometry(new List<CadGeom>() { new GeomPoint() { Point = p0 }, new GeomPoint() { Point = p1 } }, false);
                l.attr.color = Colors.DeepSkyBlue;
                l.attr.selectedPenDash = 3;
                return l;
            }

            private void addGuids(List<CadLine> lines)
            {
                if (lines.Count == 0)
                {
                    return;
                }
                CadFigure fig = control.cad.Figure;
                // All lines from one action are added inside one command, so one undo removes them
                // together.
                new InputActionCommand(Name, fig, () => lines.ForEach(l => fig.Add(l))).invoke();
                control.dataChanged?.Invoke();
                control.redraw();
            }

            /// <summary>
            /// 壁・部屋の辺に沿ってガイド線を作る（芯線でなければ壁の両面に）
            /// </summary>
            private void makeKabeGuid()
            {
                List<CadLine> lines = new List<CadLine>();
                // Half the wall thickness, used as the offset to each face.
                double w = control.cad.Figure.Kabew2;
                foreach (CadElement ce in control.cad.Figure.WallItems)
                {
                    CadGeometry cg = geometryOf(ce);
                    if (cg == null)
                    {
                        continue;
                    }
                    // Closed outlines include their closing edge.
                    int edges = cg.loop ? cg.Points.Count : cg.Points.Count - 1;
                    for (int i = 0; i < edges; i++)
                    {
                        Point p0 = cg.Points[i].Point;
                        Point p1 = cg.Points[cg.nextIndex(i)].Point;
                        Vector d = p1 - p0;
                        // A zero-length edge has no direction to offset along and is skipped.
                        if (d.Length == 0)
                        {
                            continue;
                        }
                        if (vm.IsCoreLine)
                        {
                            lines.Add(newGuid(p0, p1));
                        }
                        else
                        {
                            // Unit normal of the edge, with a line placed w to each side; edge
                            // (0,0)-(100,0) with w=50 gives guides at y=50 and y=-50.
                            Vector nv = new Vector(-d.Y, d.X);
                            nv.Normalize();
                            lines.Add(newGuid(p0 + nv * w, p1 + nv * w));
                            lines.Add(newGuid(p0 - nv * w, p1 - nv * w));
                        }
                    }
                }
                addGuids(lines);
            }

            /// <summary>
            /// ガイド線をすべて消す
            /// </summary>
            private void allDelete()
            {
                CadFigure fig = control.cad.Figure;
                // Every element whose layer is exactly the guide layer is removed in one undoable
                // command.
                List<CadElement> list = fig.items.Where(x => x.drawLayer == CadFigure.Layer.GuidLine).ToList();
                if (list.Count == 0)
                {
                    return;
                }
                new DeleteCadElement(Name, fig, list).invoke();
                control.dataChanged?.Invoke();
                control.redraw();
            }

            public override void leftButtonDown()
            {
                base.leftButtonDown();
                // In copy mode each click copies a line instead of drawing one.
                if (vm.Mode == GuidCmdMode.copy)
                {
                    copyGuid();
                    return;
                }
                if (state == 0)
                {
                    sp = Mouse;
                    state = 1;
                }
                else if (Mouse != sp)
                {
                    // A second click on the start point itself is ignored and the line stays open;
                    // any other point finishes it, and the next click starts a new one.
                    addGuids(new List<CadLine>() { newGuid(sp, Mouse) });
                    state = 0;
                }
                updateRubber();
            }

            /// <summary>
            /// クリックしたガイド線を、クリックした側へ間隔だけずらして、または角度だけ回して複写する
            /// </summary>
            private void copyGuid()
            {
                double tol = 10 * control.imt.M11;
                // LastOrDefault picks the guide line under the click that comes last in the list,
                // which is drawn above earlier ones on the same layer.
                CadLine src = control.cad.Figure.items.OfType<CadLine>()
                    .LastOrDefault(x => x.drawLayer == CadFigure.Layer.GuidLine && x.Select(orgmouse, tol));
                if (src == null)
                {
                    return;
                }
                // Only the first and last points are used, so the copy is always a straight
                // two-point line.
                Point p0 = src.geo.Points[0].Point;
                Point p1 = src.geo.Points[src.geo.Points.Count - 1].Point;
                Vector d = p1 - p0;
                if (d.Length == 0)
                {
                    return;
                }
                Matrix mt = Matrix.Identity;
                if (vm.IsCheckedAngle)
                {
                    // Rotation in degrees about the first point comes first, and the offset below
                    // is appended after it.
                    mt.RotateAt(vm.Angle, p0.X, p0.Y);
                }
                if (vm.IsCheckedStride)
                {
                    Vector nv = new Vector(-d.Y, d.X);
                    nv.Normalize();
                    // クリックした側へずらす
                    if (Vector.Multiply(orgmouse - p0, nv) < 0)
                    {
                        // A negative dot product means the click is on the other side; for line
                        // (0,0)-(100,0), normal (0,1) and a click at (50,-3) the product is -3, so
                        // the normal flips and a stride of 10 puts the copy at y=-10.
                        nv.Negate();
                    }
                    mt.Translate(nv.X * vm.Stride, nv.Y * vm.Stride);
                }
                addGuids(new List<CadLine>() { newGuid(mt.Transform(p0), mt.Transform(p1)) });
            }

            public override void rightButtonDown()
            {
                base.rightButtonDown();
                state = 0;
                updateRubber();
            }

            public override void mouseMove()
            {
                base.mouseMove();
                updateRubber();
            }

            public override void scaleChanged()
            {
                base.scaleChanged();
                updateRubber();
            }

            private void updateRubber()
            {
                // The rubber line is hidden while no start point is set or no transform exists,
                // and the guide text follows the mode.
                if (control.tf == null || state == 0)
                {
                    rubberLine.Visibility = Visibility.Hidden;
                    Guide(vm.Mode == GuidCmdMode.copy ? "左クリック：複写するガイド線" : "左クリック：ガイド線の始点");
                    return;
                }
                // Both ends are converted to screen points because the line is a canvas child.
                Point s = conv(sp);
                Point e = conv(Mouse);
                rubberLine.X1 = s.X;
                rubberLine.Y1 = s.Y;
                rubberLine.X2 = e.X;
                rubberLine.Y2 = e.Y;
                rubberLine.Visibility = Visibility.Visible;
                Guide("左クリック：ガイド線の終点、右クリック：始点に戻る");
            }

            public override void finish(OpStatus status)
            {
                // Clearing the callbacks stops the view model's buttons from reaching an operation
                // that has ended.
                vm.kabeGuidButtonClick = null;
                vm.allDeleteButtonClick = null;
                vm.changeModeGuidLine = null;
                control.canvas.Children.Remove(rubberLine);
                // 中断から戻った後に呼ばれた時は後始末だけ
                if (control.CurOp == this)
                {
                    base.finish(status);
                }
            }
        }
        #endregion
    }
}

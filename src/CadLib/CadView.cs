/*
 * Routes mouse and keyboard input from the canvas to the current operation object (CurOp) and to
 * the active snap. It also holds the view transform tf, which maps document coordinates to screen
 * pixels; imt is used for the reverse direction. setView builds tf from a document rectangle, the
 * control size and a margin, and the arrow-key handlers shift docViewRect, rebuild tf and then
 * call scaleChanged on the operation and the snap. Nested operations are saved on BackOp, and
 * finish_op pops one and replays a click so the resumed operation receives the result. combineRoom
 * merges the selected rooms by repeatedly joining overlapping outlines through combineCadGeometry.
 */
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxbeZo.CadLib
{



    public partial class CadView : UserControl
    {
        // CAD処理オブジェクト
        private BaseOp curOp;
        /// <summary>
        /// 処理の取得と設定
        /// </summary>
        private BaseOp CurOp { get => curOp; set => curOp = value; }
        /// <summary>
        /// バックアップオブジェクト
        /// </summary>
        public Stack<BackupOp> BackOp { get => backOp; set => backOp = value; }
        // 描画変換行列
        public Transform tf;

        // 逆変換行列
        public Matrix imt;

        // CAD　ドキュメント
        private CadDoc cad;




        /// <summary>
        /// CAD　ドキュメント
        /// </summary>
        public CadDoc Cad
        {
            get => cad;

            set
            {
                cad = value;
                // Assigning a document hooks its cadDataChanged delegate to this view and rebuilds
                // the floor buttons. Assigning null only clears the field, and the previous
                // document keeps its hook.
                if (cad != null)
                {
                    cad.cadDataChanged = new CadDoc.CadDataChanged(cadDataChanged);
                    makeFloorButtons();
                }
            }
        }

        /// <summary>
        /// コントロールパネル掲示するコントローのインスタンス
        /// </summary>
        private UserControl panel;

        /// <summary>
        /// コントロールパネル
        /// </summary>
        public UserControl Panel
        {
            get => panel;
            set => panel = value;
        }

        /// <summary>
        /// Public auto-property with no use in the code shown here.
        /// </summary>
        public ControlOp groupOp { get; set; }

        public string Guide
        {
            set
            {
            }
        }

        private OldZumen oz = new OldZumen();


        private Action dataChanged;
        public SelectCallback selectCallBack;
        public FloorCheckCallback floorCheckCallBack;
        public FloorReloadCallback floorReloadCallBack;
        public CadViewDrawing  viewDrawing;

        public ChangeStateCallback changeStateCallback;

        private BihinSizeChangedDelegate bihinSizeChanged;

        public ChangeModuleDelegate changeModuleDelegate;
        public ChangeDistGridDelegate changeDistGridDelegate;
        public DragFileDelegate dragFileDelegate;

        /// <summary>
        /// 描画する用紙サイズ
        /// cm単位
        /// </summary>
        public Size PaperSize
        {
            get => paperSize;
          
           
            // Setting the paper size also resets docViewRect to a rectangle of that size with its
            // corner at the document origin, so the next setView frames the paper.
            set
            {
                // 図面の表示領域
                paperSize = value;
                // CAD図面の表示領域設定
                docViewRect = new System.Windows.Rect(value);
            }
        }

        /// <summary>
        /// Document-space rectangle that setView frames. moveUp, moveDown, moveLeft and moveRight
        /// shift its X or Y before reframing.
        /// </summary>
        public Rect docViewRect;
        /// <summary>
        /// Spacing of the coarse grid lines in document units. drawGrid draws these with the
        /// parting-line colour, and calcAutoGrid halves this value to pick grid.
        /// </summary>
        private double module = 1000.0;
        /// <summary>
        /// Fine grid spacing used by on_grid, snapGrid and the fine lines in drawGrid. The instance
        /// setView also passes it to the static setView as the zoom limit.
        /// </summary>
        private double grid = 4.0;

        /// <summary>
        /// Margin saved by the last successful setView, so the arrow-key moves can reframe with the
        /// same margin.
        /// </summary>
        private double viewMergin;
        /// <summary>
        /// Control size in pixels. While it is empty or has a non-positive side, setView refuses to
        /// build a transform.
        /// </summary>
        private Size size = Size.Empty;
    
        private Size paperSize;
        public MainWindowViewModel mainVM = null;

        /// <summary>
        /// スナップ処理
        /// </summary>
        private Snap curSnap;
        /// <summary>
        /// One instance of each snap kind is created in the constructor, and SetSnap only switches
        /// curSnap among them, so returning to a snap type reuses the same object. The divide and
        /// relative snaps are given the grid snap when they are built.
        /// </summary>
        private SnapGrid gridSnap;
        private SnapDivide divideSnap;
        private SnapRelative relativeSnap;
        private Snap guidSnap;
        private SnapFree freeSnap;
        
        /// <summary>
        /// Each entry holds a suspended operation and the canvas children it had; finish_op pops
        /// the top entry to resume it.
        /// </summary>
        private Stack<BackupOp> backOp = new Stack<BackupOp>();

        // 連続コマンド実行回数
        private int commandCount;

        /// <summary>
        /// Builds the snap objects, starts with NoOp and leaves tf null. canvasMouseMove ignores
        /// input until a successful setView assigns tf. grid is written directly here, while the
        /// module goes through the Module property.
        /// </summary>
        public CadView()
        {
            InitializeComponent();
            gridSnap = new SnapGrid(this);
            divideSnap = new SnapDivide(this, gridSnap);
            relativeSnap = new SnapRelative(this, gridSnap);
            guidSnap = new SnapGuid(this);
            freeSnap = new SnapFree(this);
            paperSize = Size.Empty;
            // mainVM is still null at this point, so this call returns without doing anything.
            showGrid(false);
            Module = 100;
            grid = 10;
           
            CurOp = new NoOp(this);
            // 変換行列の作成（カメラ初期化）
            tf = null;
        }
    

        /// <summary>
        /// Chains to the parameterless constructor first, so the snaps and NoOp already exist. It
        /// then attaches the view model, creates an empty document, frames a default view, turns
        /// the grid on and takes the module from the user settings.
        /// </summary>
        public CadView(MainWindowViewModel mainVM) : this()
        {
            this.mainVM = mainVM;
            this.Cad = new CadDoc(null);
            this.Cad.setFigure();

            // Covers -7000 to 7000 on both axes, centred on the origin where drawCross draws.
            docViewRect = new System.Windows.Rect(-7000, -7000, 14000, 14000);

            showGrid(true);
            Module = Properties.Settings.Default.User_ModuleDefaultValue;
            // The fine grid starts equal to the module, so at first the fine and coarse lines
            // coincide until calcAutoGrid or other code changes grid.
            grid = module;
        }

        // デバッグ用の要素
        private List<UIElement> debugElement = new List<UIElement>();

        /// <summary>
        /// Keeps two Filter bits in step with the current state. KabeWhite is set only when the
        /// stored wall colour string equals the string form of white. Guid is set only while the
        /// current snap is a SnapGuid.
        /// </summary>
        public void ResetExFilter()
        {
            if (Data.Storage.AppStorage.Instance.CadSetting.KabeColor == System.Windows.Media.Colors.White.ToString())
            {
                Filter |= FilterType.KabeWhite.MaskBit();
            }
            else
            {
                Filter &= ~FilterType.KabeWhite.MaskBit();
            }

            if (curSnap is SnapGuid)
            {
                Filter |= FilterType.Guid.MaskBit();
            }
            else
            {
                Filter &= ~FilterType.Guid.MaskBit();
            }
        }

        /// <summary>
        /// Gives both scrollbars the same small and large step sizes.
        /// </summary>
        public void setScrollSteps(double small, double large)
        {
            // スクロールの設定
            HscrollBar.SmallChange = small;
            HscrollBar.LargeChange = large;

            VscrollBar.SmallChange = small;
            VscrollBar.LargeChange = large;
        }

        /// <summary>
        /// スナップの選択
        /// </summary>
        public void SetSnap()
        {
            // Reads the snap type from the view model, so it needs mainVM to be set.
            SetSnap(mainVM.SnapValue);
           
        }
    
        /// <summary>
        /// スナップの設定
        /// </summary>
        /// <param name="type"></param>
        public void SetSnap(SnapType type)
        {
            // The old snap is ended before the switch.
            curSnap?.term();
            // The previous snap's term has already been called before the new one is chosen here.
            switch (type)
            {              
                case SnapType.Grid:
                    curSnap = gridSnap;
                    break;
                case SnapType.Divide:
                    curSnap = divideSnap;
                    break;
                case SnapType.Relative:
                    curSnap = relativeSnap;
                    break;
                case SnapType.Guid:
                    curSnap = guidSnap;
                    break; 
                case SnapType.Free:
                    curSnap = freeSnap;
                    break;
            }
        }

        /// <summary>
        /// グリッド表示
        /// </summary>
        /// <param name="flg"></param>
        public void showGrid(bool flg)
        {
            // The grid flag lives on the view model. When there is no view model, as during the
            // parameterless constructor, the call does nothing.
            if (mainVM == null)
            {
                return;
            }
            mainVM.IsGridShow = flg;
        }

        /// <summary>
        /// Ends a nested operation and resumes the one saved on BackOp. The saved operation and its
        /// canvas elements replace the current ones, and scaleChanged lets it refresh against the
        /// current view. The result is then forwarded. After a LocationSubOp, OK replays a left
        /// click at the picked point, while Cancel and Back replay a right click. When the stack is
        /// empty, nothing happens.
        /// </summary>
        public void finish_op(OpStatus status)
        {
            if (BackOp.Count > 0)
            {
                // The finishing operation is kept here so its result can still be read after CurOp
                // is replaced.
                BaseOp current = CurOp;
                BackupOp backOp = BackOp.Pop();
                CurOp = backOp.opObj;

                // Clearing the canvas first removes the sub-operation's elements, leaving only the
                // saved ones.
                canvas.Children.Clear();
                foreach (UIElement element in backOp.elements)
                {
                    canvas.Children.Add(element);
                }

                CurOp.scaleChanged();
                if (current is LocationSubOp)
                {
                    switch (status)
                    {
                        case OpStatus.OK:
                            // The point picked by the sub-operation becomes the mouse position, so
                            // the replayed press and release act as a click at that point.
                            CurOp.Mouse = (current as LocationSubOp).Point;
                            CurOp.leftButtonDown();
                            CurOp.leftButtonUp();
                            break;
                        case OpStatus.Cancel:
                            CurOp.rightButtonDown();
                            CurOp.rightButtonUp();
                            break;
                        case OpStatus.Back:
                            CurOp.rightButtonDown();
                            CurOp.rightButtonUp();
                            break;
                    }
                    // With the divide snap active, SnapWall runs again after the replayed click.
                    if (mainVM.SnapValue == SnapType.Divide)
                    {
                        SnapWall();
                    }
                }
                else if (current is GuidLineOp || current is SelectOp)
                {
                    // Guide-line and select operations that were replaced are finished with Back,
                    // whatever status was passed in.
                    current.finish(OpStatus.Back);
                }
            }
        }

        /// <summary>
        /// Shorthand for finish_op with Cancel, which replays a right click after a location
        /// sub-operation.
        /// </summary>
        public void cancel_op()
        {
            finish_op(OpStatus.Cancel);
        }

        /// <summary>
        /// Shorthand for finish_op with Back. After a location sub-operation this also replays a
        /// right click.
        /// </summary>
        public void back_op()
        {
            finish_op(OpStatus.Back);
        }

        /// <summary>
        /// 図面に対するグリッドでの位置を取得
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public double on_grid(double d)
        {
            // Rounds to the nearest multiple of grid, with halves going away from zero. With grid
            // 10: 23 gives 2.3+0.5=2.8, truncated to 2, so 20. -27 gives -2.7-0.5=-3.2, truncated
            // to -3, so -30. 25 gives 3, so 30. 0 stays 0 because Sign(0) is 0.
            return Math.Truncate(d / grid + 0.5 * Math.Sign(d)) * grid;
        }

        /// <summary>
        /// ドキュメントに描画部品追加
        /// </summary>
        /// <param name="doc"></param>
        public void add_cad(CadElement doc)
        {
            // Adds the element straight to the document, without touching the selection.
            cad.Add(doc);
        }
     
        /// <summary>
        /// 描画部品選択
        /// </summary>
        /// <param name="po"></param>
        /// <param name="addMode"></param>
        /// <returns></returns>
        public Boolean select_cad(Point po, bool addMode)
        {
            // The pick radius is 10 multiplied by the inverse matrix's X scale, which turns 10
            // screen pixels into document units. This keeps the tolerance the same on screen at
            // any zoom.
            return cad.setSelect(po, 10 * this.imt.M11, addMode);
        }

        /// <summary>
        /// 部品を矩形で選択
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="addMode"></param>
        public void select_cad(Rect rect, bool addMode)
        {
            // Unlike the point version, the rectangle selection passes a fixed tolerance of 10
            // that does not change with zoom.
            cad.setSelect(rect, 10, addMode);
        }

        /// <summary>
        /// 選択の有無
        /// </summary>
        /// <returns></returns>
        public bool is_selected()
        {
            // A null selection list counts as nothing selected.
            if (cad.SelectItems == null)
            {
                return false;
            }
            return cad.SelectItems.Count != 0;
        }

        /// <summary>
        /// 選択エリアの取得
        /// </summary>
        /// <returns></returns>
        public Rect selectedBound()
        {
            // Returns the bounds of the current selection as computed by the document.
            return cad.getBound(cad.SelectItems);
        }

        /// <summary>
        /// 図面データを取得してテーブルに展開
        /// </summary>
        public void getRoomAttr()
        {
            CadRoomAttr attr = new CadRoomAttr();
            
        }

        /// <summary>
        /// Builds a matrix that centres docRect in a view of viewSize. It uses the smaller of the
        /// width and height ratios so the rectangle plus the margin fits both ways, then caps that
        /// scale so limit document units never span more than the view width. Example: a 14000 by
        /// 14000 rect at -7000, a 1400 by 700 view and margin 0 give ratios 0.1 and 0.05, so the
        /// scale is 0.05. The centre is (0,0), and document point (7000,0) maps to 350+700 = 1050
        /// pixels.
        /// </summary>
        public static Transform setView(Rect docRect, Size viewSize, double limit, double mergin)
        {
            // In mente mode the limit becomes 1, so the scale is capped at viewSize.Width pixels
            // per document unit.
            if (App.menteMode) 
            {
                limit = 1; 
            }
            double num = viewSize.Width / (docRect.Width + mergin);
            double num2 = viewSize.Height / (docRect.Height + mergin);
            double num3 = ((num2 < num) ? num2 : num);
            // Example: with limit 1000 and a view 1400 wide, a scale above 1.4 is cut to 1.4.
            if (limit * num3 > viewSize.Width)
            {
                num3 = viewSize.Width / limit;
            }

            double num4 = docRect.Width / 2.0 + docRect.Left;
            double num5 = docRect.Height / 2.0 + docRect.Top;
            
            Matrix matrix = new Matrix();
            // Matrix.Translate and Scale append, so the steps run in order: move the rect centre
            // to the origin, scale, then move the origin to the view centre.
            matrix.Translate(0.0 - num4, 0.0 - num5);
            matrix.Scale(num3, num3);

            // The view-centre offset is truncated to whole pixels.
            matrix.Translate((int)(viewSize.Width / 2.0), (int)(viewSize.Height / 2.0));

            return new MatrixTransform(matrix);
        }

        /// <summary>
        /// Reframes only when the control size is known. It stores the margin and rect, moves both
        /// scrollbars to the rect's top-left corner and rebuilds tf with grid as the limit. When
        /// the size is unknown it returns false and leaves tf and docViewRect unchanged.
        /// </summary>
        public Boolean setView(Rect rect , Double mergin)
        {

            if (!this.size.IsEmpty && this.size.Width > 0 && this.size.Height > 0)
            {
                this.viewMergin = mergin;

                this.docViewRect = rect;
                HscrollBar.Value = rect.X;
                VscrollBar.Value = rect.Y;
                this.tf = setView(rect, this.size, grid, mergin);
                return true;
            }  else 
            { 
                return false;
            }
        }

        /// <summary>
        /// Set on press and read on release, so canvasMouseUp forwards a button-up only for a press
        /// that canvasMouseDown saw.
        /// </summary>
        private Boolean mouseLeftDown = false;
        private Boolean mouseRightDown = false;
        private bool redrawflag;
        /// <summary>
        /// The snap handles the press before the operation does. Only one button is forwarded, with
        /// left checked before right. The canvas is redrawn after every press.
        /// </summary>
        private void canvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (curSnap != null)
            {
                curSnap.MouseDown(sender, e);
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {

                mouseLeftDown = true;
                // Focus moves to the canvas so that following key presses go to it.
                canvas.Focus();
                CurOp.leftButtonDown();
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                mouseRightDown = true;
                CurOp.rightButtonDown();
            }

            if (dataChanged != null)
            { 
                dataChanged();
            }
            redraw();
        }
        /// <summary>
        /// マウス移動処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvasMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored until setView has produced a transform.
            if (tf == null)
            {
                return;
            }
            if (curSnap != null)
            {
                curSnap.MouseMove(sender, e);
            }
            // While both buttons are held, only leftDrag is called.
            if ((e.LeftButton == MouseButtonState.Pressed))
            {
                CurOp.leftDrag();
            }
            else if ((e.RightButton == MouseButtonState.Pressed))
            {
                CurOp.rightDrag();
            }
            else
            {
                CurOp.mouseMove();
            }
        }

        /// <summary>
        /// A release is forwarded only when the matching press was seen. The flag is cleared either
        /// way, and selectCheck runs after every release.
        /// </summary>
        private void canvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (curSnap != null)
            {
                curSnap.MouseUp(sender, e);
            }
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (mouseLeftDown)
                {

                    CurOp.leftButtonUp();
                }
                mouseLeftDown = false;
            }
            if (e.RightButton == MouseButtonState.Released)
            {
                if (mouseRightDown) 
                {

                    CurOp.rightButtonUp();
                }
                mouseRightDown = false;
            }
            selectCheck();
        }

        private Boolean pressShiftKey()
        {
            return  (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) ;
        }
        private Boolean pressCtrlKey()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ;
        }
        /// <summary>
        /// wwindow handlerで動的にachiveしたmodelがcanvasKeydown設定前に入るのでpublic
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CanvasKeyDown(object sender, KeyEventArgs e) 
        {
            // Public entry point that forwards to the private handler below.
            canvasKeyDown(sender, e);
        }
        /// <summary>
        /// Ctrl+H is handled before any early return, so it works in every mode. Several operations
        /// then take over the keyboard and return early: select and print-select while items are
        /// selected, point move while points are listed, and a string operation while its input has
        /// focus. Otherwise Space cycles the grid number, Escape leaves special or guide-line
        /// modes, and the arrow keys scroll.
        /// </summary>
        private void canvasKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.H && pressCtrlKey())
            {
                changeDistGridDelegate?.Invoke();
            }


            if (curOp is SelectOp op1)
            {
                if (cad.Figure.SelectItems != null && cad.Figure.SelectItems.Count > 0)
                {
                    //do nothing.操作可。
                    //すべて選択操作処理
                    // curop.keydownの準備期間
                    return;
                }
            }
            if (curOp is PointMoveOp op2)
            {
                if (cad.Figure.ListOfPoints != null &&
                    cad.Figure.ListOfPoints.Count > 0)
                {
                    //do nothing.操作可。
                    //表示だけ変える、実態は壁を右クリック同時選択、編集操作は同じ
                    return;
                }
            }
            if (curOp is StringOp op3)
            {
                if (op3.isFocused())
                {
                    return;
                }
            }
            if (curOp is PrintSelectOp op4)
            { 
                if (cad.Figure.SelectItems != null && cad.Figure.SelectItems.Count > 0)
                {
                    //do nothing.操作不可
                    return;
                }
            }
            if (e.Key == Key.Space) {
                List<String> gridNumberList = cad.CadSetting.GridNumberList;
                // Space steps forward through GridNumberList and Ctrl+Space steps back, wrapping
                // at both ends. Example: with list 2,4,8 and current 4, c is 1, Space gives 8,
                // Space again wraps to 2, and Ctrl+Space from 2 gives 8. When the current value is
                // not in the list, c is -1 and Space picks the first entry.
                int c = gridNumberList.IndexOf(cad.CadSetting.GridNumber.ToString());
                if (!pressCtrlKey()) {
                    changeModuleDelegate?.Invoke(c == gridNumberList.Count - 1 ? int.Parse(gridNumberList[0]) : int.Parse(gridNumberList[c += 1]));
                }
                else {
                    changeModuleDelegate?.Invoke(c == 0 ? int.Parse(gridNumberList[gridNumberList.Count - 1]) : int.Parse(gridNumberList[c -= 1]));
                }
            }

            switch (e.Key)
            {
                case Key.Escape:           
                    // A special operation is first replaced by NoOp, and then selectOp switches to
                    // selection. A guide-line operation goes straight to selection. Escape does
                    // nothing in any other mode.
                    if (isSpecialOp())
                    {
                        this.newOp(new NoOp(this));
                        selectOp();
                        selectCallBack?.Invoke();
                        break;
                    }
                    else if(curOp is GuidLineOp)
                    {
                        selectOp();
                        selectCallBack?.Invoke();
                        break;

                    } else {
                        break;
                    }
                case Key.Left:
                    moveLeft();
                    break;
                case Key.Right:
                    moveRight();
                    break;
                case Key.Up:
                    moveUp();
                    break;
                case Key.Down:
                    moveDown();
                    break;
            }
        }

        /// <summary>
        /// Each arrow move shifts the view by one twentieth of the control size, converted to
        /// document units by dividing by tf's scale. Example: height 700 and scale 0.05 give 35
        /// pixels, which is 700 units. The view is then reframed, and the operation and snap are
        /// told the scale changed.
        /// </summary>
        private void moveUp()
        {
            docViewRect.Y -= size.Height / 20  / tf.Value.M22 ;
            this.setView(docViewRect, viewMergin);
            CurOp?.scaleChanged();
            curSnap?.scaleChanged();
        }
        private void moveDown()
        {
            docViewRect.Y += size.Height / 20 / tf.Value.M22;
            this.setView(docViewRect, viewMergin);
            CurOp?.scaleChanged();
            curSnap?.scaleChanged();
        }
        /// <summary>
        /// Same as the vertical moves but along X, using the width and the X scale M11.
        /// </summary>
        private void moveLeft()
        {
            docViewRect.X -= size.Width / 20 / tf.Value.M11;
            this.setView(docViewRect, viewMergin);
            CurOp?.scaleChanged();
            curSnap?.scaleChanged();
        }
        private void moveRight()
        {
            docViewRect.X += size.Width / 20 / tf.Value.M11;
            this.setView(docViewRect, viewMergin);
            CurOp?.scaleChanged();
            curSnap?.scaleChanged();
        }


        /// <summary>
        /// Moves the figure by one grid step of the document settings, Module divided by
        /// GridNumber; for example 1000 and 4 give 250. The data-changed callback and a redraw
        /// follow.
        /// </summary>
        private void ParallelMove(String message,Key direction) 
        {
            double displacementDistance = this.cad.CadSetting.Module / this.cad.CadSetting.GridNumber;
            new CadView.ParallelDisplacementCommand(message, this.cad.Figure, direction, displacementDistance).invoke();
            dataChanged?.Invoke();
            this.redraw();
        }

        /// <summary>
        /// Halves the module until the spacing is under 10 screen pixels or under 2 document units,
        /// and uses that as grid. Example: module 1000 at scale 0.05 gives minlen 200, and the
        /// candidates 1000, 500, 250, 125 stop at 125. If no candidate qualifies before i reaches
        /// 0x7fff, grid keeps its value.
        /// </summary>
        private void calcAutoGrid()
        {
            double minlen = 10 / tf.Value.M11;
            
            for(int i=1; i<0x7fff; i*=2)
            {
                double g = module/i;
                if (minlen > g || g < 2) 
                {
                    grid = g;
                    break;
                }
            }
        }

        /// <summary>
        /// Length of the point taken as a vector from the origin.
        /// </summary>
        private double getScala(Point po) 
        {
            return Math.Sqrt(po.X * po.X + po.Y * po.Y);
        }

        private double snapGrid(double d)
        {
            return snapGrid(d, grid);
        }

        private System.Windows.Point snapGrid(System.Windows.Point p)
        {
            return new System.Windows.Point(snapGrid(p.X, grid), snapGrid(p.Y, grid));
        }

        private double snapGrid(double d, double grid)
        {
            // Same nearest-multiple rounding as on_grid, but with the spacing given as an
            // argument, so the coarse lines can use module.
            return Math.Truncate(d / grid + 0.5 * Math.Sign(d)) * grid;
        }

        public void drawGrid(DrawingContext dc)
        {
            // The background comes from the user setting, or gray (100,100,100) when it is
            // missing. Once a paper size is set, a fixed gray of 150 replaces it.
            string strBackground = SettingsStorage.Instance?.UserSetting?.Grid_background_color ?? System.Windows.Media.Color.FromRgb(100, 100, 100).ToString();
            if (!PaperSize.IsEmpty)
            {
                //Gray
                Color color_gray = System.Windows.Media.Color.FromRgb(150, 150, 150);
                strBackground = color_gray.ToString();
            }
          
            string strLtGray = SettingsStorage.Instance?.UserSetting?.Grid_line_color ?? Colors.LightGray.ToString();
            string strGray = SettingsStorage.Instance?.UserSetting?.Grid_parting_line_color ?? Colors.Gray.ToString();
            string strRed = SettingsStorage.Instance?.UserSetting?.Grid_center_color ?? Colors.Red.ToString();

            // Fills the whole control area in screen pixels before any lines are drawn.
            dc.DrawRectangle(IxbeZo.Utils.CommonUtils.GetBrush(strBackground), null, new Rect(0.0, 0.0, size.Width, size.Height));

            System.Windows.Point sp, ep;
            sp = new System.Windows.Point();
            ep = new System.Windows.Point();

            Pen pen;
            pen = new Pen(IxbeZo.Utils.CommonUtils.GetBrush(strLtGray), 1);

            // Screen positions of the origin, one grid step and one module step. They are compared
            // below so that a set of lines is drawn only when its spacing is more than one pixel
            // on both axes.
            System.Windows.Point[] screenSteps = new System.Windows.Point[] {
                    this.tf.Transform(new System.Windows.Point(0, 0)),
                    this.tf.Transform(new System.Windows.Point(grid,grid)),
                    this.tf.Transform(new System.Windows.Point(module,module))
            };
            if (mainVM?.IsGridShow == true)
            {
                if (AutoGrid)
                {
                    calcAutoGrid();
                }
                // The control's corners are mapped back to document space, so the lines span
                // exactly the visible area.
                Point po1 = this.imt.Transform(new System.Windows.Point(0.0, 0.0));
                Point po2 = this.imt.Transform(new System.Windows.Point(this.size.Width, this.size.Height));


                if (Math.Abs(screenSteps[0].X - screenSteps[1].X) > 1 && Math.Abs(screenSteps[0].Y - screenSteps[1].Y) > 1)
                {

                    // Starts at the grid multiple nearest the left edge, which may lie just
                    // outside it, and steps by grid while still left of the right edge.
                    for (double x = snapGrid(po1.X); x < po2.X; x += grid)
                    {
                        sp.X = x;
                        sp.Y = po1.Y;
                        ep.X = x;
                        ep.Y = po2.Y;
                        dc.DrawLine(pen, this.tf.Transform(sp), this.tf.Transform(ep));
                    }
                    for (double y = snapGrid(po1.Y); y < po2.Y; y += grid)
                    {
                        sp.X = po1.X;
                        sp.Y = y;
                        ep.X = po2.X;
                        ep.Y = y;
                        dc.DrawLine(pen, this.tf.Transform(sp), this.tf.Transform(ep));
                    }
                }
                if (Math.Abs(screenSteps[0].X - screenSteps[2].X) > 1 && Math.Abs(screenSteps[0].Y - screenSteps[2].Y) > 1)
                {

                    // Coarse module lines are drawn after the fine lines, using the parting-line
                    // colour, so they sit on top where both coincide.
                    pen = new Pen(IxbeZo.Utils.CommonUtils.GetBrush(strGray), 1);
                    for (double x = snapGrid(po1.X, module); x < po2.X; x += module)
                    {
                        sp.X = x;
                        sp.Y = po1.Y;
                        ep.X = x;
                        ep.Y = po2.Y;
                        dc.DrawLine(pen, this.tf.Transform(sp), this.tf.Transform(ep));
                    }
                    for (double y = snapGrid(po1.Y, module); y < po2.Y; y += module)
                    {
                        sp.X = po1.X;
                        sp.Y = y;
                        ep.X = po2.X;
                        ep.Y = y;
                        dc.DrawLine(pen, this.tf.Transform(sp), this.tf.Transform(ep));

                    }
                }
            }

        }

        /// <summary>
        /// Draws a cross 400 document units long on each axis, centred on the document origin.
        /// Because it goes through tf, its screen size changes with zoom.
        /// </summary>
        public void drawCross(System.Windows.Media.DrawingContext dc)
        {

            System.Windows.Point sp, ep;
            sp = new System.Windows.Point();
            ep = new System.Windows.Point();

            string strRed = SettingsStorage.Instance?.UserSetting?.Grid_center_color ?? Colors.Red.ToString();
            Pen pen = new Pen(IxbeZo.Utils.CommonUtils.GetBrush(strRed), 1);

            sp.X = -200;
            sp.Y = 0;
            ep.X = 200;
            ep.Y = 0;
            dc.DrawLine(pen, this.tf.Transform(sp), this.tf.Transform(ep));

            sp.X = 0;
            sp.Y = -200;
            ep.X = 0;
            ep.Y = 200;
            dc.DrawLine(pen, this.tf.Transform(sp), this.tf.Transform(ep));
        }

        /// <summary>
        /// 選択された部屋の結合
        /// </summary>
        /// <param name="baseRoom">結合後の部屋の元になる部屋</param>
        /// <param name="deleteTategu">部屋の間の建具を削除するか</param>
        private void combineRoom(CadRoom baseRoom, bool deleteTategu)
        {
            // Each selected room is wrapped in a work item. The loop takes the first item and
            // looks for a later one whose bounds intersect it and whose union with it is exactly
            // one shape. The two are then replaced by the merged shape at the end of the list. A
            // merged shape that finds no partner is moved to restWorks, while an original room
            // that finds none is dropped and stays in the document untouched. Example: A touches B
            // and C stands apart. A+B is appended, C is dropped, and only AB remains.
            List<CadRoom> combinedRooms = new List<CadRoom>();
            LinkedList<CadGeomWork> works = new LinkedList<CadGeomWork>();
            LinkedList<CadGeomWork> restWorks = new LinkedList<CadGeomWork>();
            bool combined;

            foreach (CadRoom room in enumRoom(cad.SelectItems))
            {
                works.AddLast(new CadGeomWork(room));
            }

            while (works.Count > 1)
            {
                combined = false;
                CadGeomWork first = works.First();
                Rect bound = first.bound;
                works.RemoveFirst();
                foreach (CadGeomWork other in works)
                {
                    if (bound.IntersectsWith(other.bound))
                    {
                        List<CadGeometry> geos = combineCadGeometry(first.geo, other.geo);
                        if (geos.Count == 1)
                        {
                            if (first.cr != null)
                            {
                                combinedRooms.Add(first.cr);
                            }
                            if (other.cr != null)
                            {
                                combinedRooms.Add(other.cr);
                            }
                            foreach (CadGeometry geo in geos)
                            {
                                works.AddLast(new CadGeomWork(geo));
                            }
                            works.Remove(other);
                            combined = true;
                            break;
                        }
                    }
                }
                if (!combined && first.cr == null)
                {
                    restWorks.AddLast(first);
                }
            }

            // When nothing merged, combinedRooms is empty and the document is left unchanged apart
            // from the redraw.
            if (works.Count > 0)
            {
                if (combinedRooms.Count > 0)
                {
                    if (deleteTategu)
                    {
                        // 結合する部屋の二つ以上に含まれる建具を削除
                        List<CadElement> tategus = cad.Figure.items.Where(x => x is CadTategu).ToList();
                        // A fitting is removed when its first two, or three, points lie inside the
                        // floors of two or more merged rooms. This checks whether it sits on a
                        // wall the rooms shared. The floors are read before the rooms are deleted.
                        int[] hitCounts = new int[tategus.Count];
                        for (int i = 0; i < tategus.Count; i++)
                        {
                            CadTategu tategu = (CadTategu)tategus[i];
                            List<Point> points = new List<Point>();
                            points.Add(tategu.Geo.Points[0].Point);
                            points.Add(tategu.Geo.Points[1].Point);
                            if (tategu.Geo.Points.Count > 2)
                            {
                                points.Add(tategu.Geo.Points[2].Point);
                            }
                            foreach (CadRoom room in combinedRooms)
                            {
                                if (room.getFloor().geo.containAllPoints(points, true))
                                {
                                    hitCounts[i]++;
                                }
                            }
                        }
                        for (int i = 0; i < tategus.Count; i++)
                        {
                            if (hitCounts[i] >= 2)
                            {
                                cad.Figure.items.Remove(tategus[i]);
                            }
                        }
                    }

                    // The original rooms are removed from the document, and the selection is reset
                    // to an empty list.
                    foreach (CadRoom room in combinedRooms)
                    {
                        cad.Figure.items.Remove(room);
                    }
                    cad.SelectItems = new List<CadElement>();

                    // Every merged shape becomes a copy of baseRoom with that shape as its floor.
                    // Items that are still original rooms, with cr set, are skipped.
                    foreach (CadGeomWork work in works)
                    {
                        if (work.cr == null)
                        {
                            CadRoom newRoom = (CadRoom)baseRoom.clone();
                            CadDraws floor = newRoom.getFloor();
                            floor.geo = work.geo;
                            floor.geo.NormalizePoints();
                            CadDraws.AddAllWallAttr(floor);
                            newRoom.modified();
                            add_cad(newRoom);
                        }
                    }
                    foreach (CadGeomWork work in restWorks)
                    {
                        if (work.cr == null)
                        {
                            CadRoom newRoom = (CadRoom)baseRoom.clone();
                            CadDraws floor = newRoom.getFloor();
                            floor.geo = work.geo;
                            floor.geo.NormalizePoints();
                            CadDraws.AddAllWallAttr(floor);
                            newRoom.modified();
                            add_cad(newRoom);
                        }
                    }
                }
                redraw();
            }
        }

        /// <summary>
        /// 二つの図形の結合
        /// </summary>
        /// <param name="acg"></param>
        /// <param name="bcg"></param>
        /// <returns>結合後の図形</returns>
        private List<CadGeometry> combineCadGeometry(CadGeometry acg, CadGeometry bcg)
        {
            // Works in four steps. First, the two outlines are split at their crossings. Second,
            // each piece is sorted as outer or inner, depending on whether it falls inside the
            // other shape. Third, edges the two shapes share are kept once. Fourth, the outer
            // pieces are chained into closed shapes. Several shapes can result, and combineRoom
            // accepts the merge only when there is exactly one.
            List<CadSegment> segmentsA = acg.getSegmentWithStroke();
            List<CadSegment> segmentsB = bcg.getSegmentWithStroke();

            // 交点と重なり範囲の端点を登録
            foreach (CadSegment segA in segmentsA)
            {
                foreach (CadSegment segB in segmentsB)
                {
                    Point[] crossPoints = CadSegment.cross(segA, segB);
                    foreach (Point cp in crossPoints)
                    {
                        // Crossing points that fall on a segment's own end points are not
                        // recorded, since they would not split it.
                        if (!segA.isEdge(cp))
                        {
                            segA.crossPoints.Add(cp);
                        }
                        if (!segB.isEdge(cp))
                        {
                            segB.crossPoints.Add(cp);
                        }
                    }
                    // When two overlapping segments differ in stroke type or stroked flag, the
                    // ends of the overlap are added as split points too, so the differently styled
                    // stretch becomes a separate piece.
                    if (segA.strokeType != segB.strokeType || segA.isStroked != segB.isStroked)
                    {
                        Point? overlapStart, overlapEnd;
                        if (CadCom.overlapRange(segA.sp, segA.ep, segB.sp, segB.ep, out overlapStart, out overlapEnd))
                        {
                            if (segA.sp != overlapStart.Value && segA.ep != overlapStart.Value)
                            {
                                segA.crossPoints.Add(overlapStart.Value);
                            }
                            if (segA.sp != overlapEnd.Value && segA.ep != overlapEnd.Value)
                            {
                                segA.crossPoints.Add(overlapEnd.Value);
                            }
                            if (segB.sp != overlapStart.Value && segB.ep != overlapStart.Value)
                            {
                                segB.crossPoints.Add(overlapStart.Value);
                            }
                            if (segB.sp != overlapEnd.Value && segB.ep != overlapEnd.Value)
                            {
                                segB.crossPoints.Add(overlapEnd.Value);
                            }
                        }
                    }
                }
            }

            // 外周の線分と内側の線分に分ける
            List<CadSegment> outlines = new List<CadSegment>();
            List<CadSegment> insidesA = new List<CadSegment>();
            List<CadSegment> insidesB = new List<CadSegment>();
            foreach (CadSegment segA in segmentsA)
            {
                // divides() returns the pieces of the segment. A piece whose representative point
                // is outside the other shape belongs to the merged outline.
                foreach (CadSegment part in segA.divides())
                {
                    if (!bcg.containPoint(part.repPoint(), true))
                    {
                        outlines.Add(part);
                    }
                    else
                    {
                        insidesA.Add(part);
                    }
                }
            }
            foreach (CadSegment segB in segmentsB)
            {
                foreach (CadSegment part in segB.divides())
                {
                    if (!acg.containPoint(part.repPoint(), true))
                    {
                        outlines.Add(part);
                    }
                    else
                    {
                        insidesB.Add(part);
                    }
                }
            }

            // 両方の図形で重なる線分は一つだけ残す
            foreach (CadSegment insideA in insidesA)
            {
                // A shared edge shows up as an inner piece of both shapes with the same start and
                // end. One copy goes back onto the outline, and inner pieces without a match are
                // discarded.
                CadSegment same = null;
                foreach (CadSegment insideB in insidesB)
                {
                    if (CadSegment.almostEqu(insideA.sp, insideB.sp) && CadSegment.almostEqu(insideA.ep, insideB.ep))
                    {
                        same = insideB;
                        break;
                    }
                }
                if (same != null)
                {
                    insidesB.Remove(same);
                    // A's piece is kept when its stroke type is the default; otherwise B's piece
                    // is kept.
                    outlines.Add(insideA.strokeType == default ? insideA : same);
                }
            }

            // 線分をつないで閉じた図形を作成
            List<CadGeometry> result = new List<CadGeometry>();
            while (outlines.Count > 0)
            {
                List<CadSegment> chain = new List<CadSegment>();
                CadSegment current = outlines[0];
                outlines.Remove(current);
                chain.Add(current);
                int lastCount = outlines.Count;
                CadSegment start = current;
                while (outlines.Count > 0)
                {
                    // Among the pieces that start where the current piece ends, the one whose
                    // tangent gives the largest CadCom.rad angle to the current end tangent is
                    // chosen next.
                    Vector tangent = current.Tangent(current.ep);
                    double maxAngle = -Math.PI;
                    CadSegment next = null;
                    foreach (CadSegment seg in outlines)
                    {
                        if (CadSegment.almostEqu(seg.sp, current.ep))
                        {
                            double angle = CadCom.rad(tangent, seg.Tangent(seg.sp));
                            if (angle > maxAngle)
                            {
                                maxAngle = angle;
                                next = seg;
                            }
                        }
                    }
                    if (next != null)
                    {
                        current = next;
                        chain.Add(next);
                        outlines.Remove(next);
                    }
                    // A chain is closed once it has more than one piece and its end meets the
                    // start of its first piece.
                    if (chain.Count > 1 && CadSegment.almostEqu(current.ep, start.sp))
                    {
                        List<CadGeom> geoms = new List<CadGeom>();
                        foreach (CadSegment seg in chain)
                        {
                            if (seg is CadLineSegment)
                            {
                                // Line pieces are stored as their start point, and arc pieces as a
                                // bulge arc with their h and r, each keeping its stroke settings.
                                geoms.Add(new GeomPoint() { Point = seg.sp, isStroked = seg.isStroked, strokeType = seg.strokeType });
                            }
                            else if (seg is CadArcSegment arcSeg)
                            {
                                GeomArc arc = new GeomArc();
                                arc.Point = seg.sp;
                                arc.h = arcSeg.h;
                                arc.r = arcSeg.r;
                                arc.reft = GeomArc.refType.bulge;
                                arc.isStroked = seg.isStroked;
                                arc.strokeType = seg.strokeType;
                                geoms.Add(arc);
                            }
                        }
                        CadGeometry geometry = new CadGeometry(geoms, true);
                        // Closed shapes with zero or negative area are dropped.
                        if (geometry.area() > 0)
                        {
                            result.Add(geometry);
                        }
                        break;
                    }
                    // If a pass adds no segment, the last segment is popped off the chain and the
                    // search goes on from the new chain tail. This steps back out of a dead end
                    // instead of looping forever.
                    if (lastCount == outlines.Count)
                    {
                        // Popped pieces are not returned to the outline list, so they are
                        // discarded. If the chain is empty, a new chain starts from the next
                        // remaining piece.
                        if (chain.Count > 0)
                        {
                            CadSegment last = chain.Last();
                            chain.Remove(last);
                            current = chain.Count > 0 ? chain.Last() : last;
                        }
                        else
                        {
                            current = outlines[0];
                            outlines.Remove(current);
                            start = current;
                            chain = new List<CadSegment>();
                            chain.Add(current);
                        }
                    }
                    else
                    {
                        // Progress was made, so the count is updated for the next dead-end check.
                        // If the pieces run out before the chain closes, that chain is dropped.
                        lastCount = outlines.Count;
                    }
                }
            }
            return result;
        }

    }
}

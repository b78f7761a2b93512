/*
 * Draws one CadTategu scaled to fit this canvas. showTategu replaces the held CadTategu with a new
 * one built from the id and the IsChecked flags, clears the cached drawing and invalidates the
 * view. On the next render, OnRender asks the item for its geometry, stores that geometry's
 * bounds, and records a wall line plus the item into a DrawingGroup that later renders reuse.
 * Every render rescales the cached drawing through setView so the stored bounds sit centred in the
 * current size. The two geometries and the CadDoc are static, built by Init and shared by every
 * instance.
 */
using System.Windows;

using System.Windows.Media;

using System.Windows.Controls;




namespace IxbeZo.CadLib
{
    /// <summary>
    /// 建具（１個）の表示をするクラス
    /// 
    /// </summary>
    public class TateguView : Canvas
    {
        /// <summary>
        /// Item currently shown; each showTategu call replaces it, and rendering is skipped while
        /// its tateguId is 0.
        /// </summary>
        CadTategu ct;
        /// <summary>
        /// Bounds of the geometry taken when the drawing was last recorded; setView fits this
        /// rectangle and getBound returns it.
        /// </summary>
        System.Windows.Rect rect;
        /// <summary>
        /// Cached recording of the wall line and the item; null means OnRender records it again on
        /// its next pass.
        /// </summary>
        DrawingGroup dg;
        /// <summary>
        /// Shared by all instances: cg holds three points on the x axis, and cgCornar turns at
        /// (1500,0) and ends at (1500,1000).
        /// </summary>
        static CadGeometry cg;
        static CadGeometry cgCornar;
        static CadDoc doc;

        public bool IsCheckedAmado { get; set; }
        public bool IsCheckedKousi { get; set; }
        public bool IsCheckedCenter { get; set; }
        public bool IsCheckedWall { get; set; }
        public bool IsCheckedDashLine { get; set; }

        public TateguView()
        {
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = false;

            ct = new CadTategu();
            ct.dc = 2;

            // Init runs only while either shared geometry is missing, so later instances reuse the
            // existing ones.
            if (cg == null || cgCornar == null)
            {
                Init();
            }
            ct.Geo = cg;
        }

        static public void Init()
        {
            cg = new CadGeometry();
            GeomPoint[] gp = new GeomPoint[3];
            gp[0] = new GeomPoint();
            gp[1] = new GeomPoint();
            gp[0].Point = new System.Windows.Point(0, 0);
            gp[1].Point = new System.Windows.Point(1500, 0);
            cg.Add(gp[0]);
            cg.Add(gp[1]);
            gp[2] = new GeomPoint();
            gp[2].Point = new System.Windows.Point(2500, 0);
            cg.Add(gp[2]);

            cgCornar = new CadGeometry();
            // New GeomPoint objects are created before the array is refilled, so the points
            // already added to cg are not modified here.
            gp[0] = new GeomPoint();
            gp[1] = new GeomPoint();
            gp[0].Point = new System.Windows.Point(0, 0);
            gp[1].Point = new System.Windows.Point(1500, 0);
            cgCornar.Add(gp[0]);
            cgCornar.Add(gp[1]);
            gp[2] = new GeomPoint();
            gp[2].Point = new System.Windows.Point(1500, 1000);
            cgCornar.Add(gp[2]);

            doc = new CadDoc(null, false);
        }

        /// <summary>
        /// showplan用の形表示メソッド
        /// </summary>
        /// <param name="id"></param>
        public void showTategu(int id)
        {
            // A fresh CadTategu is built on each call, so no per-item setting carries over from
            // the previous one.
            ct = new CadTategu();
            ct.dc = 3;
            ct.Geo = cg;
            ct.name = "";
            ct.tateguId = id;
            ct.isAmado = this.IsCheckedAmado;
            ct.isKousi = this.IsCheckedKousi;
            ct.isCenter = this.IsCheckedCenter;
            ct.isFrame = this.IsCheckedWall;
            ct.isUpside = this.IsCheckedDashLine;

            //角窓の時はジオメトリを切り替える
            if (Tategu.isCornerWindow(id))
                ct.Geo = cgCornar;
            else
                ct.Geo = cg;

            ct.backWhite = true;  //白は見えなくなるので
            // Clearing the cache makes OnRender record the new item and capture its bounds on the
            // next pass.
            dg = null;
            InvalidateVisual();
        }

        public System.Windows.Media.Transform setView(System.Windows.Rect docRect, System.Windows.Size viewSize, double limit, double mergin)
        {
            // Example: a 1000x500 rect in a 300x200 view with margin 500 gives rx = 300/1500 = 0.2
            // and ry = 200/1000 = 0.2, so r = 0.2, and the smaller ratio keeps both axes inside
            // the view.
            double rx = viewSize.Width / (docRect.Width + mergin);
            double ry = viewSize.Height / (docRect.Height + mergin);
            double r = (ry < rx) ? ry : rx;
            // With limit 1, as OnRender passes it, r is capped at viewSize.Width.
            if (limit * r > viewSize.Width)
            {
                r = viewSize.Width / limit;
            }
            double dx = docRect.Width / 2 + docRect.Left;
            double dy = docRect.Height / 2 + docRect.Top;
            System.Windows.Media.Matrix am;
            am = new System.Windows.Media.Matrix();
            // The order matters: the rect centre moves to the origin, is scaled, then lands on the
            // view centre rounded down to whole pixels; in the example above, (500,250) maps to
            // (150,100).
            am.Translate(-dx, -dy);
            am.Scale(r, r);
            am.Translate((int)(viewSize.Width / 2), (int)(viewSize.Height / 2));
            return new System.Windows.Media.MatrixTransform(am);
        }


        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);
            if (ActualWidth > 0 && ActualHeight > 0)
            {  //画面の大きさが0のときは表示しない
                if (ct != null)
                {
                    if (ct.tateguId != 0)
                    {  //建具idが0のときは表示しない

                        // The geometry is requested on every render, but rect is set from its
                        // bounds only when the drawing is recorded.
                        Geometry g = ct.getGeometry(doc.Figure.Kabew2);

                        System.Windows.Media.Transform am;
                        if (dg == null)
                        {  //dgがnullは最初のときだけ、
                            if (g != null)
                            {

                                rect = g.Bounds;
                                dg = new DrawingGroup();

                                using (System.Windows.Media.DrawingContext dic = dg.Open())
                                {
                                    // Corner ids get an L-shaped wall: a horizontal line from
                                    // x=-5000 to cgCornar's second point, then a vertical line
                                    // from there drawn with a pen 5 units wider. Other ids get one
                                    // straight line from -5000 to 5000.
                                    if (Tategu.isCornerWindow(ct.tateguId))
                                    {
                                        System.Windows.Point sp = cgCornar.Points[1].Point;
                                        dic.DrawLine(new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, doc.Figure.Kabew), new System.Windows.Point(-5000, 0), sp);
                                        dic.DrawLine(new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, doc.Figure.Kabew + 5), sp, new System.Windows.Point(sp.X, 5000));
                                    }
                                    else
                                    {
                                        dic.DrawLine(new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, doc.Figure.Kabew), new System.Windows.Point(-5000, 0), new System.Windows.Point(5000, 0));
                                    }
                                    CadTategu t = ct;
                                    if (t != null)
                                        t.draw(dic, 8, CadFigure.Layer.Joinery | CadFigure.Layer.Wall_White, doc);

                                }
                            }
                        }
                        // rect and dg persist across renders, so a resize only recomputes the
                        // transform with margin 500; a rect with zero width or height draws
                        // nothing.
                        am = setView(rect, new System.Windows.Size(ActualWidth, ActualHeight), 1, 500);
                        if (am != null)
                        {
                            if (rect.Width > 0 && rect.Height > 0)
                            {  // 幅0、高さ0ではない時実行
                                if (dg != null)
                                {
                                    dc.PushTransform(am);
                                    dc.DrawDrawing(dg);
                                    dc.Pop();
                                }
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Before anything has been recorded, this is a default Rect at the origin with zero size.
        /// </summary>
        public System.Windows.Rect getBound()
        {
            return rect;
        }
    }
}

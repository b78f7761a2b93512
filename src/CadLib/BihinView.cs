/*
 * Draws one fixture figure on a Canvas, scaled and centred to fit the control, optionally mirrored
 * and with a red dot at a chosen anchor. The show methods pick the figure through a static cache
 * keyed by path, reset the anchor and flip flags, and call setFigure. setFigure stores the
 * figure's bounds and drops the cached drawing. OnRender then rebuilds the DrawingGroup when it is
 * missing or the control size has changed, and draws it through the matrix from setView. div9 maps
 * a click in the control back to an anchor value, undoing any flip.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxbeZo.Utils;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 備品（１個）の表示をするクラス
    /// 
    /// </summary>
    public class BihinView : Canvas
    {
        /// <summary>
        /// 読み込んだ備品図形（パスごと）. 一覧を作り直すたびにファイルを読み直さないように、全ての BihinView で共有する
        /// </summary>
        static Dictionary<string, CadFigure> figures = new Dictionary<string, CadFigure>();
        /// <summary>
        /// Created by the first constructor call with isCurrent false, so it does not replace the
        /// setting in AppStorage. Every instance passes it to each element's draw.
        /// </summary>
        static CadDoc doc;

        /// <summary>
        /// These fields hold the figure shown (null when the path was empty or the file could not
        /// be read), its bounds, the drawing built from it in figure coordinates, and the control
        /// size that drawing was built for.
        /// </summary>
        CadFigure fig;
        System.Windows.Rect rect;
        DrawingGroup dg;
        System.Windows.Size dgSize;

        /// <summary>
        /// 基準位置の表示
        /// </summary>
        bool isAnchor;
        CadElement.PosType anchor;
        bool isFlipH;
        bool isFlipV;

        // 基準位置の列(左・中央・右)と行(上・中央・下)の値
        static readonly int[] dirX = new int[] { 0, 8, 4 };
        /// <summary>
        /// div9 adds one value from each table. For example, the middle column and the bottom row
        /// give 8 + 2 = 10.
        /// </summary>
        static readonly int[] dirY = new int[] { 0, 1, 2 };

        public BihinView()
        {
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = false;

            if (doc == null)
            {
                doc = new CadDoc(null, false);
            }
        }

        /// <summary>
        /// 備品の形を表示する（一覧用）
        /// </summary>
        /// <param name="path">備品ファイルのパス</param>
        /// <param name="edit">備品を保存した後の表示のときtrue（ファイルを読み直す）</param>
        public void showBihin(string path, bool edit)
        {
            // edit true bypasses the cache and reloads the file, so a saved change shows up.
            this.fig = getFigure(path, edit);
            this.isAnchor = false;
            this.isFlipH = false;
            this.isFlipV = false;
            setFigure();
        }

        /// <summary>
        /// 備品の形を表示する
        /// </summary>
        /// <param name="relative">pathがデータフォルダからの相対パスのときtrue</param>
        /// <param name="path">備品ファイルのパス</param>
        public void showBihin(bool relative, string path)
        {
            showBihin(relative ? Path.Combine(CommonUtils.GetDataDirectoryPath(), path) : path, false);
        }

        /// <summary>
        /// 備品の形を基準位置の印付きで表示する
        /// </summary>
        /// <param name="path">備品ファイルのパス</param>
        /// <param name="pt">基準位置（備品の図形での位置）</param>
        /// <param name="flipH">左右反転</param>
        /// <param name="flipV">上下反転</param>
        public void showWithAnchorPoint(string path, CadElement.PosType pt, bool flipH = false, bool flipV = false)
        {
            this.fig = getFigure(path, false);
            this.isAnchor = true;
            this.anchor = pt;
            this.isFlipH = flipH;
            this.isFlipV = flipV;
            setFigure();
        }

        /// <summary>
        /// 表示中の備品の図形の範囲
        /// </summary>
        public System.Windows.Rect getBound()
        {
            return rect;
        }

        /// <summary>
        /// 表示を縦横３つずつに分けて、クリックした位置の基準位置を返す（反転表示中は備品の図形での位置に戻す）
        /// </summary>
        /// <param name="p">表示の左上からの位置</param>
        public int div9(System.Windows.Point p)
        {
            // Example: on a 90×90 control, a click at (45, 80) gives cells 1 and 2, so the result
            // is 8 + 2 = 10. With isFlipH the middle column stays 2 - 1 = 1, while a click at (10,
            // 80) would flip from column 0 to column 2.
            int x = cell(p.X, ActualWidth);
            int y = cell(p.Y, ActualHeight);
            if (isFlipH) x = 2 - x;
            if (isFlipV) y = 2 - y;
            return dirX[x] + dirY[y];
        }

        private static int cell(double v, double length)
        {
            // A control that has not been laid out yet has zero size; returning 0 here avoids a
            // division by zero.
            if (length <= 0) return 0;
            int i = (int)(v * 3 / length);
            // Clamps the cell to 0..2. A click exactly on the right or bottom edge gives 3, which
            // becomes 2.
            return i < 0 ? 0 : (i > 2 ? 2 : i);
        }

        /// <summary>
        /// 表示する備品図形（読んだ図形は覚えておく）
        /// </summary>
        private static CadFigure getFigure(string path, bool reload)
        {
            if (string.IsNullOrEmpty(path)) return null;
            // Null results from loadFigure are cached too, so a missing file stays null for that
            // path until a reload is asked for.
            if (!reload && figures.TryGetValue(path, out CadFigure f)) return f;
            return figures[path] = loadFigure(path);
        }

        /// <summary>
        /// ファイルから備品図形を読む（.fig と .esp）. ファイルが無いときはnull
        /// </summary>
        internal static CadFigure loadFigure(string path)
        {
            if (!File.Exists(path)) return null;
            // The extension is compared in lower case, so .FIG and .Esp load too. Other extensions
            // give null.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".esp":
                    CadESP cesp = new CadESP();
                    cesp.LoadESP(path);
                    return cesp.getCadFig();
                case ".fig":
                    return CadFigure.Load(path);
            }
            return null;
        }

        private void setFigure()
        {
            rect = new System.Windows.Rect();
            if (fig != null)
            {
                System.Windows.Rect r = fig.getBound();
                // rect stays the zero-size default when there is no figure or its bounds are
                // empty, which makes OnRender draw nothing.
                if (!r.IsEmpty) rect = r;
            }
            // dgをnullにして、OnRenderで新しい備品の描画を作り直す
            dg = null;
            InvalidateVisual();
        }

        /// <summary>
        /// 備品の範囲を余白を付けて表示の中央に合わせる
        /// </summary>
        private Matrix setView(System.Windows.Rect docRect, System.Windows.Size viewSize, double mergin)
        {
            // The scale is the smaller of the two fits, so the whole figure plus its margin stays
            // visible. Example: bounds 100×50, view 220×110 and margin 0.1 give rx = 220/110 = 2,
            // ry = 110/55 = 2, r = 2. The matrix moves the bounds' centre to the origin, scales it
            // (negative for a flip, which mirrors about the centre), then moves it to the view
            // centre. Matrix methods append, so this order matters.
            double rx = viewSize.Width / (docRect.Width * (1 + mergin));
            double ry = viewSize.Height / (docRect.Height * (1 + mergin));
            double r = (ry < rx) ? ry : rx;
            double dx = docRect.Width / 2 + docRect.Left;
            double dy = docRect.Height / 2 + docRect.Top;
            Matrix am = new Matrix();
            am.Translate(-dx, -dy);
            am.Scale(isFlipH ? -r : r, isFlipV ? -r : r);
            am.Translate(viewSize.Width / 2, viewSize.Height / 2);
            return am;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            //画面の大きさが0のとき、範囲の無い備品のときは表示しない
            if (ActualWidth <= 0 || ActualHeight <= 0 || fig == null || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            System.Windows.Size size = new System.Windows.Size(ActualWidth, ActualHeight);
            // 基準位置の印が見えるように余白を広くとる
            Matrix am = setView(rect, size, isAnchor ? 0.3 : 0.1);

            // The drawing depends on the size through mag, so a resize rebuilds it even when the
            // figure has not changed.
            if (dg == null || dgSize != size)
            {
                // 線の太さは画面で1ドットより細くしない
                double mag = 1 / System.Math.Abs(am.M11);
                dg = new DrawingGroup();
                using (DrawingContext dic = dg.Open())
                {
                    foreach (CadElement ce in fig.items)
                    {
                        drawSub(ce, dic, mag);
                    }
                }
                dgSize = size;
            }

            dc.PushTransform(new MatrixTransform(am));
            dc.DrawDrawing(dg);
            dc.Pop();

            if (isAnchor)
            {
                // The anchor's x comes from its flags: center_top gives half the width, right_top
                // the full width, otherwise the left edge. Its y comes from the low two bits: 1 is
                // the middle, 2 the bottom. The point goes through am so the dot follows any flip.
                // The dot is drawn after Pop so its 4-pixel radius is not scaled.
                double ax = ((anchor & CadElement.PosType.center_top) == CadElement.PosType.center_top) ? rect.Width / 2
                    : (((anchor & CadElement.PosType.right_top) == CadElement.PosType.right_top) ? rect.Width : 0);
                double ay = ((int)anchor & 3) == 1 ? rect.Height / 2 : (((int)anchor & 3) == 2 ? rect.Height : 0);
                System.Windows.Point p = am.Transform(new System.Windows.Point(rect.Left + ax, rect.Top + ay));
                dc.DrawEllipse(Brushes.Red, null, p, 4, 4);
            }
        }

        /// <summary>
        /// グループは中の要素を全て描く（CadBihin と同じ）
        /// </summary>
        private void drawSub(CadElement ce, DrawingContext dc, double mag)
        {
            // Groups are walked recursively, and elements that are neither groups nor ICadDrawable
            // are skipped. Everything is drawn on the Exterior layer with the shared doc.
            if (ce is CadGroup)
            {
                foreach (CadElement c in ((CadGroup)ce).Items)
                {
                    drawSub(c, dc, mag);
                }
            }
            else if (ce is ICadDrawable drawable)
            {
                drawable.draw(dc, mag, CadFigure.Layer.Exterior, doc);
            }
        }
    }
}

/*
 * Abstract base of drawing elements with layer flags, a tag, visibility, selection state and a
 * per-instance id, plus virtual hooks for geometry, transform, hit testing and lifecycle that
 * subclasses override. The static helpers write CadGeometry chains as SVG paths, either the whole
 * outline for fills or only the stroked edges of one wall-deletion type for lines. They also
 * convert what an element draws into SVG by rendering it to a DrawingGroup and flattening curves
 * into lines. XmlInclude lists the subclasses so XmlSerializer can read polymorphic element lists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Views.Info;
using Svg.Pathing;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 図面要素の基底クラス
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CadLine)), XmlInclude(typeof(CadBihin)), XmlInclude(typeof(CadDimension)),
     XmlInclude(typeof(CadBuildingSite)), XmlInclude(typeof(CadGroup)), XmlInclude(typeof(CadText)),
     XmlInclude(typeof(CadRoom)), XmlInclude(typeof(CadDraws)), XmlInclude(typeof(CadTategu)),
     XmlInclude(typeof(CadKaidan)), XmlInclude(typeof(CadImage)), XmlInclude(typeof(CadSvg)),
     XmlInclude(typeof(CadStatic))]
    public abstract class CadElement
    {
        /// <summary>
        /// 配置の基準位置. 列(左:0、右:4、中央:8)と行(上:0、中央:1、下:2)の和
        /// </summary>
        public enum PosType
        {
            left_top = 0,
            left_center = 1,
            left_bottom = 2,
            right_top = 4,
            right_center = 5,
            right_bottom = 6,
            center_top = 8,
            /// <summary>
            /// Column plus row, e.g. center_center is 8 + 1.
            /// </summary>
            center_center = 9,
            center_bottom = 10,
        }

        //描画するレイヤー
        [XmlAttribute] public CadFigure.Layer drawLayer;
        //選択できるレイヤー
        [XmlAttribute] public CadFigure.Layer selectLayer;
        //要素の役割を表すタグ
        [XmlAttribute] public string tag = "";
        //表示するかどうか
        [XmlAttribute] public bool visible = true;
        //選択中かどうか
        [XmlIgnore] public bool isSelected;
        //要素の識別(コマンドが変更前後の形を覚えるのに使う)
        [XmlIgnore] public Guid id = Guid.NewGuid();

        public CadElement()
        {
        }

        //共通の情報を写した要素を作る
        public CadElement(CadElement c)
        {
            c.copyTo(this);
        }

        /// <summary>
        /// 共通の情報を複製先に写す
        /// </summary>
        /// <param name="dst">複製先</param>
        protected void copyTo(CadElement dst)
        {
            // isSelected and id are not copied, so a clone starts unselected with its own id.
            dst.drawLayer = drawLayer;
            dst.selectLayer = selectLayer;
            dst.tag = tag;
            dst.visible = visible;
        }

        /// <summary>
        /// 複製する
        /// </summary>
        public abstract CadElement clone();

        /// <summary>
        /// 図形を求める(図面の座標、無いときはnull)
        /// </summary>
        public virtual Geometry getGeometry()
        {
            // Null means no shape; Select returns false and CadFigure.getBound skips the element.
            return null;
        }

        /// <summary>
        /// データを回転、拡大縮小、移動する
        /// </summary>
        public virtual void transform(Matrix mt)
        {
        }

        /// <summary>
        /// ポイント位置で選択されているかどうかを判断. 図形の内側か、線から er 以内なら選択
        /// </summary>
        public virtual bool Select(Point po, double er)
        {
            Geometry g = getGeometry();
            if (g == null) {
                return false;
            }
            // The pen is twice er wide so the stroke reaches er on each side of the outline, e.g.
            // er 5 gives a 10-wide pen.
            return g.FillContains(po) || g.StrokeContains(new Pen(Brushes.Black, er * 2), po);
        }

        /// <summary>
        /// 変更後に派生データを作り直す
        /// </summary>
        public virtual void modified()
        {
        }

        /// <summary>
        /// 図面から削除される直前に呼ばれる
        /// </summary>
        public virtual void removing(CadFigure fig)
        {
        }

        /// <summary>
        /// ジオメトリ全体の経路(塗り用)をSVGのパスに追加する
        /// </summary>
        /// <param name="l">追加先</param>
        /// <param name="g">ジオメトリ(NextGeometryも含む)</param>
        /// <returns>追加先</returns>
        public static SvgPathSegmentList svgSegment(SvgPathSegmentList l, CadGeometry g)
        {
            // Walks the chained NextGeometry parts, each as its own subpath.
            for (CadGeometry cg = g; cg != null; cg = cg.NextGeometry) {
                int n = cg.Points.Count;
                // Empty parts are skipped without a MoveTo.
                if (n == 0) {
                    continue;
                }
                l.Add(new SvgMoveToSegment(false, toPointF(cg.Points[0].Point)));
                // Closed parts have n edges, the last wrapping to Points[0] through the modulo;
                // open parts have n-1, e.g. closed n=4 gives 0-1, 1-2, 2-3, 3-0.
                int last = cg.loop ? n : n - 1;
                for (int i = 0; i < last; i++) {
                    l.Add(svgEdge(cg.Points[i], cg.Points[(i + 1) % n].Point));
                }
                if (cg.loop) {
                    l.Add(new SvgClosePathSegment(false));
                }
            }
            return l;
        }

        /// <summary>
        /// 線を引く辺のうち、指定した種類の辺だけをSVGのパスに追加する
        /// </summary>
        /// <param name="l">追加先</param>
        /// <param name="g">ジオメトリ(NextGeometryも含む)</param>
        /// <param name="t">辺の種類</param>
        /// <returns>追加先</returns>
        public static SvgPathSegmentList svgSegment(SvgPathSegmentList l, CadGeometry g, KabeDeleteType t)
        {
            for (CadGeometry cg = g; cg != null; cg = cg.NextGeometry) {
                int n = cg.Points.Count;
                int last = cg.loop ? n : n - 1;
                // Declared per part, so runs never join across NextGeometry.
                bool connected = false;     //前の辺とつながっているか
                for (int i = 0; i < last; i++) {
                    CadGeom sg = cg.Points[i];
                    // A skipped edge breaks the run: with types A,A,B,A and t=A the output is
                    // MoveTo p0, edges 0 and 1, then MoveTo p3 and edge 3.
                    if (!sg.isStroked || sg.strokeType != t) {
                        connected = false;
                        continue;
                    }
                    if (!connected) {
                        l.Add(new SvgMoveToSegment(false, toPointF(sg.Point)));
                    }
                    l.Add(svgEdge(sg, cg.Points[(i + 1) % n].Point));
                    connected = true;
                }
            }
            return l;
        }

        //頂点から次の頂点までの辺(直線か弧)
        private static SvgPathSegment svgEdge(CadGeom sg, Point ep)
        {
            // If getArcParams fails, the arc edge is written as a straight line to ep.
            if (sg is GeomArc arc && CadCom.getArcParams(sg.Point, ep, arc.h, out double r)) {
                // 弧高が半径を超えると半円より大きい弧. 弧高が正なら始点→終点の左側(画面の下向き)に膨らむ
                SvgArcSize size = Math.Abs(arc.h) > r ? SvgArcSize.Large : SvgArcSize.Small;
                SvgArcSweep sweep = arc.h > 0 ? SvgArcSweep.Negative : SvgArcSweep.Positive;
                // Circular arc: both radii r, no rotation.
                return new SvgArcSegment((float)r, (float)r, 0, size, sweep, false, toPointF(ep));
            }
            return new SvgLineSegment(false, toPointF(ep));
        }

        private static System.Drawing.PointF toPointF(Point p)
        {
            // Coordinates are narrowed to float for the SVG library.
            return new System.Drawing.PointF((float)p.X, (float)p.Y);
        }

        /// <summary>
        /// 要素が描く図形をSVGにする(描画と同じ図形を、塗りと線の色・太さ・点線で)
        /// </summary>
        public static Svg.SvgElement svgDrawn(ICadDrawable drawable, CadFigure.Layer layer, CadDoc doc, double mag)
        {
            DrawingGroup dg = new DrawingGroup();
            using (DrawingContext dc = dg.Open()) {
                // Uses the element's own draw so the SVG matches what is shown on screen.
                drawable.draw(dc, mag, layer, doc);
            }
            return svgDrawing(dg);
        }

        private static Svg.SvgElement svgDrawing(Drawing drawing)
        {
            if (drawing is GeometryDrawing gd) {
                Svg.SvgPath path = new Svg.SvgPath() { PathData = new SvgPathSegmentList() };
                // Flattening turns arcs and curves into straight pieces; each segment is read as a
                // PolyLineSegment or else cast to LineSegment.
                foreach (PathFigure f in gd.Geometry.GetFlattenedPathGeometry().Figures) {
                    path.PathData.Add(new SvgMoveToSegment(false, toPointF(f.StartPoint)));
                    foreach (PathSegment s in f.Segments) {
                        foreach (Point p in s is PolyLineSegment pl ? pl.Points : new PointCollection { ((LineSegment)s).Point }) {
                            path.PathData.Add(new SvgLineSegment(false, toPointF(p)));
                        }
                    }
                    if (f.IsClosed) {
                        path.PathData.Add(new SvgClosePathSegment(false));
                    }
                }
                path.Fill = svgPaint(gd.Brush);
                // A missing pen passes null, which svgPaint turns into none.
                path.Stroke = svgPaint(gd.Pen?.Brush);
                if (gd.Pen != null) {
                    path.StrokeWidth = new Svg.SvgUnit((float)gd.Pen.Thickness);
                    if (gd.Pen.DashStyle?.Dashes.Count > 0) {
                        path.StrokeDashArray = new Svg.SvgUnitCollection();
                        // WPF dash lengths are multiples of the pen thickness while SVG wants
                        // absolute lengths, e.g. dashes 2,1 with thickness 3 become 6,3.
                        path.StrokeDashArray.AddRange(gd.Pen.DashStyle.Dashes.Select(x => new Svg.SvgUnit((float)(x * gd.Pen.Thickness))));
                    }
                }
                return path;
            }
            // A DrawingGroup recurses into its children; any other drawing kind yields an empty
            // group.
            Svg.SvgGroup group = new Svg.SvgGroup();
            if (drawing is DrawingGroup dg) {
                foreach (Drawing d in dg.Children) {
                    group.Children.Add(svgDrawing(d));
                }
            }
            return group;
        }

        //単色の塗り(透明、単色以外はなし)
        private static Svg.SvgPaintServer svgPaint(Brush brush)
        {
            // Gradients, other brushes, null and fully transparent colors all become none.
            if (!(brush is SolidColorBrush sb) || sb.Color.A == 0) {
                return Svg.SvgPaintServer.None;
            }
            return new Svg.SvgColourServer(System.Drawing.Color.FromArgb(sb.Color.A, sb.Color.R, sb.Color.G, sb.Color.B));
        }
    }
}

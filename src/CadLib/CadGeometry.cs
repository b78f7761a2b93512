/*
 * Polyline or polygon as a vertex list in which each vertex owns the edge to the next; loop closes
 * the last edge back to the first, and NextGeometry chains extra parts. Arc edges carry a bulge h,
 * turned into center and radius by CadCom.getArcParams, with positive h drawn counterclockwise.
 * clone, transform and getDraw follow the chain, while area, hit tests, containment, bounds and
 * segment lists use only this part's own points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 頂点(CadGeom)の並びで表す折れ線・多角形
	/// </summary>
	public class CadGeometry
	{
		/// <summary>頂点</summary>
		public List<CadGeom> Points = new List<CadGeom>();

		/// <summary>閉じた図形かどうか</summary>
		[XmlAttribute]
		public bool loop;

		/// <summary>続きの図形</summary>
		public CadGeometry NextGeometry;

		public CadGeometry()
		{
		}

		/// <summary>
		/// 頂点のリストから作る(リストはそのまま使う)
		/// </summary>
		public CadGeometry(List<CadGeom> geoms, bool loop)
		{
			// The list is shared, not copied.
			Points = geoms;
			this.loop = loop;
		}

		/// <summary>
		/// 頂点を追加する
		/// </summary>
		public void Add(CadGeom g)
		{
			Points.Add(g);
		}

		/// <summary>
		/// 複製する
		/// </summary>
		public CadGeometry clone()
		{
			// Deep copy: vertices and the whole NextGeometry chain are cloned.
			CadGeometry cg = new CadGeometry(Points.Select(x => x.Clone()).ToList(), loop);
			cg.NextGeometry = NextGeometry?.clone();
			return cg;
		}

		/// <summary>
		/// 次の頂点のインデックス
		/// </summary>
		public int nextIndex(int i)
		{
			// On an open shape the last index gives Count, so callers stay below edgeCount.
			return loop ? (i + 1) % Points.Count : i + 1;
		}

		/// <summary>辺の数</summary>
		private int edgeCount => loop ? Points.Count : Math.Max(Points.Count - 1, 0);

		/// <summary>
		/// 面積(時計回りで正、円弧の膨らみを含む)
		/// </summary>
		public double area()
		{
			// Starts from the chord polygon of all vertices, closing edge included, then adds or
			// removes each arc's circular segment.
			double s = CadCom.area(Points.Select(x => x.Point).ToList()) / 2;
			for (int i = 0; i < Points.Count; i++) {
				Point sp = Points[i].Point;
				Point ep = Points[(i + 1) % Points.Count].Point;
				Point cp;
				double r;
				if (Points[i] is GeomArc a && CadCom.getArcParams(sp, ep, a.h, out cp, out r)) {
					// 弓形の面積 r²(α - sinα)/2 を膨らみの向きで増減する
					double al = 2 * Math.Atan2(CadCom.dist(sp, ep) / 2, r - Math.Abs(a.h));
					s -= Math.Sign(a.h) * r * r * (al - Math.Sin(al)) / 2;
				}
			}
			return s;
		}

		/// <summary>
		/// 時計回りかどうか
		/// </summary>
		public bool isClockwise()
		{
			return area() > 0;
		}

		/// <summary>
		/// 頂点の並びを逆にする(辺の属性と膨らみの向きは保つ)
		/// </summary>
		public void reverse()
		{
			int n = Points.Count;
			List<CadGeom> rev = new List<CadGeom>();
			for (int k = 0; k < n; k++) {
				// 新しいk番目の辺は元の (n-2-k) 番目の辺を逆に辿る
				CadGeom g = Points[(2 * n - 2 - k) % n].Clone();
				g.Point = Points[n - 1 - k].Point;
				if (g is GeomArc a) {
					a.h = -a.h;
				}
				rev.Add(g);
			}
			Points.Clear();
			Points.AddRange(rev);
		}

		/// <summary>
		/// 辺と点の距離(端点との距離も含む)
		/// </summary>
		private double edgeDist(int i, Point p)
		{
			Point sp = Points[i].Point;
			Point ep = Points[(i + 1) % Points.Count].Point;
			double d = Points[i].dist(sp.X, sp.Y, ep.X, ep.Y, p.X, p.Y);
			// Taking the minimum with both endpoint distances keeps the result no larger than the
			// nearest endpoint.
			return Math.Min(d, Math.Min(CadCom.dist(sp, p), CadCom.dist(ep, p)));
		}

		/// <summary>
		/// 点に近い辺のインデックス(許容値内に無ければ-1)
		/// </summary>
		public int nearIndex(Point p, double tol)
		{
			int idx = -1;
			double min = tol;
			for (int i = 0; i < edgeCount; i++) {
				double d = edgeDist(i, p);
				// Starts at tol and uses <=, so only edges within tol count and on a tie the later
				// edge wins.
				if (d <= min) {
					min = d;
					idx = i;
				}
			}
			return idx;
		}

		/// <summary>
		/// 点に近い角の頂点のインデックス(角まるめ用. 閉じていない図形の端点は角でない. 前後の辺が直線でなければ-1)
		/// </summary>
		public int nearVertex(Point p)
		{
			int n = Points.Count;
			int idx = -1;
			double min = double.MaxValue;
			// Needs at least three points; open shapes skip the first and last vertex.
			for (int i = loop ? 0 : 1; n >= 3 && i < (loop ? n : n - 1); i++) {
				double d = CadCom.dist(Points[i].Point, p);
				if (d < min) {
					min = d;
					idx = i;
				}
			}
			// Vertex idx joins edge idx-1 and edge idx, wrapping to n-1 for idx 0; rounding needs
			// both straight.
			if (idx >= 0 && (Points[idx] is GeomArc || Points[(idx - 1 + n) % n] is GeomArc)) {
				return -1;
			}
			return idx;
		}

		/// <summary>
		/// 指定した辺の上で点に近い点
		/// </summary>
		public Point onPoint(int i, Point p)
		{
			return Points[i].onPoint(Points[nextIndex(i)].Point, p);
		}

		/// <summary>
		/// 点が図形に含まれるか
		/// </summary>
		/// <param name="p">点</param>
		/// <param name="edgeCounts">辺上の点を含むとみなすか</param>
		public bool containPoint(Point p, bool edgeCounts)
		{
			int n = Points.Count;
			if (n == 0) {
				return false;
			}
			bool inside = false;
			for (int i = 0; i < n; i++) {
				Point sp = Points[i].Point;
				Point ep = Points[(i + 1) % n].Point;
				// The closing edge is tested even when loop is false; a point within zero_error of
				// an edge returns edgeCounts at once.
				if (edgeDist(i, p) < CadCom.zero_error) {
					return edgeCounts;
				}
				// 弦の多角形で交差数を数える
				if ((sp.Y > p.Y) != (ep.Y > p.Y) &&
					p.X < sp.X + (p.Y - sp.Y) * (ep.X - sp.X) / (ep.Y - sp.Y)) {
					inside = !inside;
				}
				// 弦と弧の間(弓形)にあれば内外が入れ替わる
				Point cp;
				double r;
				if (Points[i] is GeomArc a && CadCom.getArcParams(sp, ep, a.h, out cp, out r) &&
					CadCom.dist(cp, p) < r && -CadCom.line(sp, ep, p) * a.h > 0) {
					inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// すべての点が図形に含まれるか
		/// </summary>
		public bool containAllPoints(List<Point> pts, bool edgeCounts)
		{
			return pts.All(p => containPoint(p, edgeCounts));
		}

		/// <summary>
		/// 点が図形の内側にあり、どの辺からもmargin以上離れているか
		/// </summary>
		public bool isInsidePoint(Point p, double margin)
		{
			// Strictly inside: edge points are excluded, and no edge may lie within margin.
			return containPoint(p, false) && nearIndex(p, margin) == -1;
		}

		/// <summary>
		/// 外接矩形(円弧の膨らみを含む)
		/// </summary>
		public Rect getBound()
		{
			Rect rc = Rect.Empty;
			for (int i = 0; i < Points.Count; i++) {
				rc.Union(Points[i].Point);
				Point sp = Points[i].Point;
				Point ep = Points[(i + 1) % Points.Count].Point;
				Point cp;
				double r;
				// i < edgeCount leaves out the unused arc data of an open shape's last vertex.
				if (Points[i] is GeomArc a && i < edgeCount && CadCom.getArcParams(sp, ep, a.h, out cp, out r)) {
					// 弧に含まれる上下左右の端点
					foreach (Vector v in new[] { new Vector(r, 0), new Vector(-r, 0), new Vector(0, r), new Vector(0, -r) }) {
						// Only the circle's extreme points on the bulge side of the chord lie on
						// the arc.
						if (-CadCom.line(sp, ep, cp + v) * a.h > 0) {
							rc.Union(cp + v);
						}
					}
				}
			}
			return rc;
		}

		/// <summary>
		/// 各辺の線分(始点終点と形のみ)
		/// </summary>
		public List<CadSegment> getSegment()
		{
			List<CadSegment> segs = new List<CadSegment>();
			for (int i = 0; i < edgeCount; i++) {
				segs.Add(CadSegment.getSegment(Points[i], Points[nextIndex(i)]));
			}
			return segs;
		}

		/// <summary>
		/// 各辺の線分(描画の有無と壁消し種別付き)
		/// </summary>
		public List<CadSegment> getSegmentWithStroke()
		{
			List<CadSegment> segs = getSegment();
			for (int i = 0; i < segs.Count; i++) {
				// Segment i comes from Points[i], the vertex that owns that edge.
				segs[i].isStroked = Points[i].isStroked;
				segs[i].strokeType = Points[i].strokeType;
			}
			return segs;
		}

		/// <summary>
		/// 座標変換する(続きの図形も含む)
		/// </summary>
		public void transform(Matrix mt)
		{
			// 膨らみは拡大率で伸縮し、裏返しでは向きが変わる
			double det = mt.Determinant;
			// sqrt|det| is the uniform scale, e.g. scaling by 2 gives det 4 and sc 2; a mirror
			// gives det -1, so h flips while r stays.
			double sc = Math.Sqrt(Math.Abs(det));
			foreach (CadGeom g in Points) {
				g.Point = mt.Transform(g.Point);
				if (g is GeomArc a) {
					a.h *= Math.Sign(det) * sc;
					a.r *= sc;
				}
			}
			NextGeometry?.transform(mt);
		}

		/// <summary>
		/// 長さ0の辺の頂点と、前の辺と同じ属性で一直線に続く頂点を取り除く
		/// </summary>
		public void NormalizePoints()
		{
			// Stops at two points so a shape is never reduced below a single edge.
			for (int i = 0; i < Points.Count && Points.Count > 2; i++) {
				CadGeom pg = Points[(i + Points.Count - 1) % Points.Count];
				CadGeom g = Points[i];
				Point np = Points[(i + 1) % Points.Count].Point;
				// The closing edge is checked only on a closed shape.
				bool empty = (loop || i < Points.Count - 1) && CadCom.almostEqu(g.Point, np);
				bool straight = (loop || (i > 0 && i < Points.Count - 1)) && pg is GeomPoint && g is GeomPoint &&
					pg.isStroked == g.isStroked && pg.strokeType == g.strokeType &&
					CadCom.almostZero(CadCom.distLinePoint(pg.Point, np, g.Point)) && (g.Point - pg.Point) * (np - g.Point) > 0;
				if (empty || straight) {
					Points.RemoveAt(i);
					// 一つ前の頂点から調べ直す
					i = Math.Max(i - 2, -1);
				}
			}
		}

		/// <summary>
		/// 描画用の図形(続きの図形も含む)
		/// </summary>
		/// <param name="isFilled">塗りつぶすかどうか</param>
		public Geometry getDraw(bool isFilled)
		{
			StreamGeometry sg = new StreamGeometry();
			using (StreamGeometryContext ctx = sg.Open()) {
				for (CadGeometry cg = this; cg != null; cg = cg.NextGeometry) {
					if (cg.Points.Count == 0) {
						continue;
					}
					ctx.BeginFigure(cg.Points[0].Point, isFilled, cg.loop);
					for (int i = 0; i < cg.edgeCount; i++) {
						CadGeom g = cg.Points[i];
						Point ep = cg.Points[cg.nextIndex(i)].Point;
						Point cp;
						double r;
						if (g is GeomArc a && CadCom.getArcParams(g.Point, ep, a.h, out cp, out r)) {
							// Matches svgEdge: large when |h| exceeds r, and a positive h sweeps
							// counterclockwise.
							ctx.ArcTo(ep, new Size(r, r), 0, Math.Abs(a.h) > r,
								a.h > 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, g.isStroked, false);
						} else {
							// The per-edge isStroked lets unstroked edges still bound the fill.
							ctx.LineTo(ep, g.isStroked, false);
						}
					}
				}
			}
			// Frozen so the geometry is read-only and can be shared.
			sg.Freeze();
			return sg;
		}

		/// <summary>
		/// パス図形(続きの図形も含む)
		/// </summary>
		/// <param name="isFilled">塗りつぶすかどうか</param>
		public Geometry getPathDraw(bool isFilled)
		{
			return PathGeometry.CreateFromGeometry(getDraw(isFilled));
		}

		/// <summary>
		/// 塗りつぶすパス図形
		/// </summary>
		public Geometry getPathDraw()
		{
			return getPathDraw(true);
		}
	}
}

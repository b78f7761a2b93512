/*
 * Represents straight and arc edges between two points and splits figures where their edges cross.
 * getSegment builds the edge kind from a pair of vertices, and cross finds the points two edges
 * share. Callers put such points in crossPoints, and divides then cuts the edge at them in order
 * along it. Subclasses supply containment, position along the edge and construction of a sub-edge.
 * part copies the stroke flag and wall-erase type onto each piece.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 始点から終点への一辺(図形の結合・交差判定用)
	/// </summary>
	public abstract class CadSegment
	{
		/// <summary>始点</summary>
		public Point sp;

		/// <summary>終点</summary>
		public Point ep;

		/// <summary>辺を描くかどうか</summary>
		public bool isStroked = true;

		/// <summary>辺の壁消し種別</summary>
		public KabeDeleteType strokeType;

		/// <summary>分割する点</summary>
		public List<Point> crossPoints = new List<Point>();

		protected CadSegment(Point sp, Point ep)
		{
			this.sp = sp;
			this.ep = ep;
		}

		/// <summary>
		/// 頂点から辺を作る(直線は直線、円弧は円弧)
		/// </summary>
		public static CadSegment getSegment(CadGeom start, CadGeom end)
		{
			// An arc edge comes only from a GeomArc vertex whose bulge h gives valid arc
			// parameters to the next vertex; any other case, including a degenerate arc, gives a
			// straight edge.
			if (start is GeomArc a && CadCom.getArcParams(start.Point, end.Point, a.h, out double r)) {
				return new CadArcSegment(start.Point, end.Point, a.h);
			}
			return new CadLineSegment(start.Point, end.Point);
		}

		/// <summary>
		/// 二辺の交点
		/// </summary>
		public static Point[] cross(CadSegment a, CadSegment b)
		{
			if (a is CadLineSegment && b is CadLineSegment) {
				Point cp = new Point();
				// Two lines give at most one point, or an empty array when intersectionPoint
				// reports none.
				return CadCom.intersectionPoint(a.sp, a.ep, b.sp, b.ep, ref cp) ? new[] { cp } : new Point[0];
			}
			Point[] ps;
			if (a is CadArcSegment aa && b is CadArcSegment ba) {
				ps = CadCom.crossCircleAndCircle(aa.cp, aa.r, ba.cp, ba.r);
			} else {
				// The arc is taken from whichever side is a CadArcSegment, and the other side is
				// treated as the line.
				CadArcSegment arc = (a as CadArcSegment) ?? (CadArcSegment)b;
				CadSegment line = (a is CadArcSegment) ? b : a;
				ps = CadCom.crossLineAndCircle(line.sp, line.ep, arc.cp, arc.r);
			}
			// Circle intersections are kept only where they lie on both edges, and exact
			// duplicates are removed.
			return ps.Where(p => a.isContain(p) && b.isContain(p)).Distinct().ToArray();
		}

		/// <summary>
		/// 座標がほぼ等しいか
		/// </summary>
		public static bool almostEqu(Point a, Point b)
		{
			return CadCom.almostEqu(a, b);
		}

		/// <summary>
		/// 点が端点か
		/// </summary>
		public bool isEdge(Point p)
		{
			return almostEqu(p, sp) || almostEqu(p, ep);
		}

		/// <summary>
		/// 点が辺上にあるか(端点を含む)
		/// </summary>
		public abstract bool isContain(Point p);

		/// <summary>
		/// 点が辺上にあるか(端点を除く)
		/// </summary>
		public bool isContainWithoutEdge(Point p)
		{
			return isContain(p) && !isEdge(p);
		}

		/// <summary>
		/// 分割する点で分けた辺(描画の有無と壁消し種別を引き継ぐ)
		/// </summary>
		public IEnumerable<CadSegment> divides()
		{
			Point s = sp;
			// Points are visited in order of position from sp. With sp (0,0), ep (10,0) and
			// crossPoints (5,0), (2,0), (10,0), (5,0), the pieces are (0,0)-(2,0), (2,0)-(5,0) and
			// (5,0)-(10,0); the repeated (5,0) matches the running start and (10,0) matches ep, so
			// both are skipped.
			foreach (Point p in crossPoints.OrderBy(x => position(x))) {
				if (!almostEqu(p, s) && !almostEqu(p, ep)) {
					yield return part(s, p);
					s = p;
				}
			}
			// The last piece always ends at ep, so an edge with no usable points yields one piece
			// equal to itself.
			yield return part(s, ep);
		}

		/// <summary>
		/// 辺の代表点(中間点)
		/// </summary>
		public abstract Point repPoint();

		/// <summary>
		/// 辺上の点での進行方向
		/// </summary>
		public abstract Vector Tangent(Point at);

		/// <summary>
		/// 始点からの辺上の位置
		/// </summary>
		protected abstract double position(Point p);

		/// <summary>
		/// 同じ線上のsからeまでの辺
		/// </summary>
		protected abstract CadSegment segment(Point s, Point e);

		private CadSegment part(Point s, Point e)
		{
			CadSegment seg = segment(s, e);
			seg.isStroked = isStroked;
			seg.strokeType = strokeType;
			return seg;
		}
	}
}

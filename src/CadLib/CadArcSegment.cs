/*
 * An arc edge defined by its end points and a signed bulge h. The constructor derives the centre
 * and radius. Points are placed by the angle turned from the start point, in the direction set by
 * the sign of h, and isContain, repPoint and segment all rely on that angle.
 */
using System;
using System.Windows;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 円弧の辺
	/// </summary>
	public class CadArcSegment : CadSegment
	{
		/// <summary>中心</summary>
		public Point cp;

		/// <summary>半径</summary>
		public double r;

		/// <summary>膨らみ(弦からの高さ)</summary>
		public double h;

		public CadArcSegment(Point sp, Point ep, double h) : base(sp, ep)
		{
			this.h = h;
			CadCom.getArcParams(sp, ep, h, out cp, out r);
		}

		/// <summary>回る向き(画面座標の角度の増減)</summary>
		private int dir => h > 0 ? -1 : 1;

		/// <summary>
		/// 始点から回った角度(0～2π)
		/// </summary>
		protected override double position(Point p)
		{
			// Angles are normalised into [0, 2π). A raw -π/2 becomes 3π/2, and the start point
			// itself gives 0.
			double a = dir * (Math.Atan2(p.Y - cp.Y, p.X - cp.X) - Math.Atan2(sp.Y - cp.Y, sp.X - cp.X));
			while (a < 0) {
				a += 2 * Math.PI;
			}
			return a % (2 * Math.PI);
		}

		/// <summary>
		/// 始点から角度aだけ回った弧上の点
		/// </summary>
		private Point pointAt(double a)
		{
			double s = Math.Atan2(sp.Y - cp.Y, sp.X - cp.X) + dir * a;
			return new Point(cp.X + r * Math.Cos(s), cp.Y + r * Math.Sin(s));
		}

		/// <summary>
		/// 点が弧上にあるか(端点を含む)
		/// </summary>
		public override bool isContain(Point p)
		{
			// The strict < position(ep) keeps points past the end out; the end points themselves
			// are accepted through isEdge.
			return isEdge(p) || (Math.Abs(CadCom.dist(cp, p) - r) < CadCom.zero_error && position(p) < position(ep));
		}

		/// <summary>
		/// 弧の中点
		/// </summary>
		public override Point repPoint()
		{
			return pointAt(position(ep) / 2);
		}

		/// <summary>
		/// 弧上の点での進行方向
		/// </summary>
		public override Vector Tangent(Point at)
		{
			Vector v = new Vector(-(at.Y - cp.Y) * dir, (at.X - cp.X) * dir);
			v.Normalize();
			return v;
		}

		/// <summary>
		/// 同じ円上のsからeまでの弧(膨らみは弧の中点と弦の距離)
		/// </summary>
		protected override CadSegment segment(Point s, Point e)
		{
			Point m = pointAt((position(s) + position(e)) / 2);
			Vector n = new Vector(-(e.Y - s.Y), e.X - s.X);
			n.Normalize();
			// The new bulge is the signed distance of the arc midpoint from the chord, measured
			// along the chord's unit normal.
			return new CadArcSegment(s, e, (m - s) * n);
		}
	}
}

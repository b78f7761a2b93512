/*
 * A straight segment from sp to ep that fills in the line-specific parts of the base segment: the
 * parameter along the line, the containment test, the midpoint, the direction and building a
 * sub-segment of the same kind.
 */
using System;
using System.Windows;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 直線の辺
	/// </summary>
	public class CadLineSegment : CadSegment
	{
		public CadLineSegment(Point sp, Point ep) : base(sp, ep)
		{
		}

		/// <summary>
		/// 点が辺上にあるか(端点を含む)
		/// </summary>
		public override bool isContain(Point p)
		{
			double t = position(p);
			// Unless p is an end point, it must project within 0..1 and lie within zero_error of
			// the line.
			return isEdge(p) || (t >= 0 && t <= 1 && Math.Abs(CadCom.distLinePoint(sp, ep, p)) < CadCom.zero_error);
		}

		/// <summary>
		/// 辺の中点
		/// </summary>
		public override Point repPoint()
		{
			return CadCom.lineCenter(sp, ep);
		}

		/// <summary>
		/// 辺の向き
		/// </summary>
		public override Vector Tangent(Point at)
		{
			Vector v = ep - sp;
			v.Normalize();
			return v;
		}

		/// <summary>
		/// 始点0、終点1とした位置
		/// </summary>
		protected override double position(Point p)
		{
			Vector v = ep - sp;
			// The projection is normalised by the squared length: sp gives 0, the midpoint 0.5, ep
			// 1, and points beyond the ends fall outside 0..1.
			return (p - sp) * v / v.LengthSquared;
		}

		protected override CadSegment segment(Point s, Point e)
		{
			return new CadLineSegment(s, e);
		}
	}
}

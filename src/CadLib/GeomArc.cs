/*
 * Models a curved segment that starts at the inherited Point and ends at an end point passed into
 * each method. The segment is bent by the signed value h, which CadCom.getArcParams turns into a
 * centre and radius. The sign of h picks the chord side and the turning direction used by dist,
 * divide, repPoint and rdivide. When no circle can be found, the methods fall back to
 * straight-line helpers or to a sentinel result. The refp field is serialized to XML through the
 * string property xml_refp.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 弧線の図形要素
	/// </summary>
	public class GeomArc : CadGeom
	{
		/// <summary>
		/// 参照様式
		/// </summary>
		public enum refType{
			/// <summary>孤長-膨らみ比</summary>
			bulge,
			/// <summary>接線ベクトル-降下度</summary>
			tangent,
			/// <summary>接線ベクトル-曲率半径</summary>
			path,
		}
		
		/// <summary>頂部の高さ</summary>
		[XmlAttribute]
		public double h;

		/// <summary>半径</summary>
		[XmlAttribute]
		public double r;

		/// <summary>参照ベクトル</summary>
		[XmlIgnore]
		public Point refp;
		
		/// <summary>参照様式</summary>
		[XmlAttribute]
		public refType reft;
		
		/// <summary>
		/// 参照ベクトル(XML入出力用)
		/// </summary>
		[XmlAttribute("refp")]
		public string xml_refp {
			// The invariant culture keeps the "x,y" text the same on every machine, so saved XML
			// reads back under any locale.
			get {
				TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
				return tc.ConvertToInvariantString(refp);
			}
			set {
        		TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
				refp = (Point)tc.ConvertFromInvariantString(value);
			}
		}
		
		/// <summary>弧線に対して逆向きに俯瞰するかどうか</summary>
		[XmlAttribute]
		public bool revflag { set; get; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="GeomArc"/> class.
		/// </summary>
		public GeomArc()
		{
		}

		/// <summary>
		/// 弧線と同一座標かチェック
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(
			object obj)
		{
			//同一参照なら等しい
			if (System.Object.ReferenceEquals(this, obj))
			{
				return true;
			}
			//Nullまたは別の型と比較
			if (obj is GeomArc)
			{
			}else{
				return false;
			}
			GeomArc w = (GeomArc)obj;
			
			// Every stored field must match. GetHashCode uses only Point, so arcs that are equal
			// here always hash the same.
			return (this.Point == w.Point && this.h.CompareTo(w.h) == 0 && this.r.CompareTo(w.r) == 0
			        && this.refp == w.refp && this.reft == w.reft && this.revflag == w.revflag);
		}
		
		/// <summary>
		/// ハッシュ値を返す
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return Point.X.GetHashCode() ^ Point.Y.GetHashCode();
		}

		/// <summary>
		/// 線分と点線間の距離を求める
		/// </summary>
		/// <param name="sx">始点X</param>
		/// <param name="sy">始点Y</param>
		/// <param name="ex">終点X</param>
		/// <param name="ey">終点Y</param>
		/// <param name="x">点X</param>
		/// <param name="y">点Y</param>
		public override double dist(double sx, double sy, double ex, double ey, double x, double y){
			// This local r hides the field r, so computing the distance leaves the stored radius
			// unchanged.
			double cx;
			double cy;
			double r;
			// 中心と半径を計算
			if(!CadCom.getArcParams(sx, sy, ex, ey, h, out cx, out cy, out r)){
				// 中心と半径が求められない場合は計算対象外
				return double.MaxValue;
			}
			// 弦の直線式を求める
			double A = 0;
			double B = 0;
			double C = 0;
			CadCom.getLineParams(sx, sy, ex, ey, ref A, ref B, ref C);
			// The radial gap is |r - distance to centre|. For example, with r = 5 and a point 3
			// from the centre, hh = 2.
			Vector vec = new Vector(x - cx, y - cy);
			// 中心と点の距離
			double hh = Math.Abs(r - vec.Length);
			// pointが弦より上かを判定
			bool ff = (-(A*x + B*y + C) * h) > 0;
			// A point counts only when the sign of A*x+B*y+C is opposite to the sign of h. Points
			// on the chord fail the test and get double.MaxValue.
			if(ff == true){
				// 見える側の円弧なら返す
				return hh;
			}
			return double.MaxValue;
		}
		
		/// <summary>
		/// 線分と点線間の距離を求める
		/// </summary>
		/// <param name="sx">始点X</param>
		/// <param name="sy">始点Y</param>
		/// <param name="ex">終点X</param>
		/// <param name="ey">終点Y</param>
		/// <param name="x">点X</param>
		/// <param name="y">点Y</param>
		public override double? sdist(double sx, double sy, double ex, double ey, double x, double y){
			return CadCom.adist(sx, sy, ex, ey, h, x, y);
		}

		/// <summary>
		/// 分割
		/// </summary>
		/// <param name="ep">終点</param>
		/// <param name="n">分割数</param>
		public override IEnumerable<Point> divide(Point ep, int n){
			Point sp = Point;
			// 始点
			yield return sp;
			double cx;
			double cy;
			double r;
			// With n <= 1, or when no circle exists, only the start and end points are yielded.
			if(n > 1 && CadCom.getArcParams(sp.X, sp.Y, ep.X, ep.Y, h, out cx, out cy, out r)){
				// 中心から始点への方位を求める
				Vector vec = new Vector(1, 0);
				
				// 回転方向は始点と終点を入れ替える
				Point p1, p2;
				// Angles are measured from p1. For h > 0 that is the end point, and k = ea - di
				// below puts the output back in start-to-end order.
				if(h > 0){
					p1 = ep;
					p2 = sp;
				}else{
					p1 = sp;
					p2 = ep;
				}
				Vector vec1 = new Vector(p1.X - cx, p1.Y - cy);
				vec1.Normalize();
				double sa = CadCom.rad(vec, vec1);
				
				// 弧の角度を求める
				vec = new Vector(p2.X - cx, p2.Y - cy);
				vec.Normalize();
				double ea = CadCom.rad(vec1, vec);
				// The sweep is made non-negative so that the step st = ea / n is positive.
				while(ea < 0){
					ea = ea + Math.PI*2;
				}
				
				// ステップ分割幅
				double st = ea / n;
				
				double di = st;
				// The loop yields the interior points. For example, with ea = π and n = 4, it
				// yields angles π/4, π/2 and 3π/4.
				while(di < ea){
					double k;
					// 回転方向は始点と終点を入れ替える
					if(h > 0){
						k = (ea - di);
					} else {
						k = di;
					}
					
					double x = Math.Cos(k + sa) * r + cx;
					double y = Math.Sin(k + sa) * r + cy;
					yield return new Point(x, y);
					di += st;
				}
			}
			// 終点
			yield return ep;
		}
		
		/// <summary>
		/// 参照用の頂部点座標
		/// </summary>
		/// <param name="ep">終点</param>
		/// <returns>参照用の頂部点座標</returns>
		public Point repPoint(Point ep){
			Point sp = this.Point;
			// 中心と半径を計算
			// 弧線が円に近い場合は、弧線をその弦を一辺とした正三角形の外接円で近似する
			// 弧線が円弧の場合には半径を保持
			
			// 弦を求める
			double a;
			double b;
			double c;
			CadCom.getLineParams(sp, ep, out a, out b, out c);

			Point op;
			// r here is the field, so this call overwrites the stored radius as a side effect.
			CadCom.getArcParams(sp, ep, h, out op, out r);
			// 円の中心点から線に垂線に延ばした線と円が交わる点Pを求める
			Vector vector1 = new Vector((sp.X - op.X), (sp.Y - op.Y));
			Vector vector2 = new Vector((ep.X - op.X), (ep.Y - op.Y));
			vector1.Normalize();
			vector2.Normalize();
			
			// 方位ベクトルの和
			Vector vector = (vector1 + vector2);
			// When the two unit vectors do not cancel, their sum points from the centre toward the
			// apex. If |h| exceeds r, the apex lies on the far side, so the direction is flipped.
			if(vector.Length > 0.0001){
				vector.Normalize();

				// 方位ベクトルの和が半径より長くなる場合、その逆
				if(Math.Abs(h) > r){
					vector = -vector;
				}
			}else{
				// 方位ベクトルのベクトル和が0になる場合で、かつ直線の場合、直線の方位
				if(h < 0){
					// The vectors cancel when the end points are opposite each other through the
					// centre. In that case the chord normal (a, b) is used instead, with its sign
					// chosen by h.
					vector = new Vector(a, b);
				}else{
					vector = new Vector(-a, -b);
				}
				vector.Normalize();
			}
			// The apex is the centre plus r times the unit direction.
			return new Point(vector.X * r + op.X, vector.Y * r + op.Y);
		}
		
		/// <summary>
		/// 指定された点を含む図形の点を返す
		/// </summary>
		/// <param name="ep">終点</param>
		/// <param name="po">判定対象座標</param>
		/// <returns>
		/// 判定対象座標に近い図形の座標
		/// </returns>
		public override Point onPoint(Point ep, Point po){
			double px = po.X;
			double py = po.Y;
			double sx = this.Point.X;
			double sy = this.Point.Y;
			double ex = ep.X;
			double ey = ep.Y;
			double cx;
			double cy;
			double r;
			// 円弧座標
			if(CadCom.getArcParams(sx, sy, ex, ey, h, out cx, out cy, out r)){
				// 前後方向余弦
				double x;
				double y;
				double z;
				// The point is projected radially onto the circle, using the unit direction from
				// the centre toward po.
				CadCom.getHoukouyogen(cx, cy, px, py, out x, out y, out z);
				
				return new Point(x * r + cx, y * r + cy);
			}
			// 直線座標
			CadCom.getOnLinePoint(this.Point, ep, ref px, ref py);
			return new Point(px, py);
		}
		
		/// <summary>
		/// 指定された点を含む図形の点を返す
		/// </summary>
		/// <param name="ep">終点</param>
		/// <param name="rp">判定対象座標</param>
		/// <param name="op">取得対象座標</param>
		/// <returns>
		/// 取得に成功したか
		/// </returns>
		public override bool getNearPointOnLine(Point ep, Point rp, ref Point? op){
			return CadCom.getNearPosOnArc(this.Point, ep, rp, h, ref op);
		}
		
		public override IEnumerable<Point> rdivide(Point np, Point fp, double grid){
			// 近い座標が始点ならフラグは0
			var shp = (this.Point.X == fp.X && this.Point.Y == fp.Y) ? fp : np;
			var ehp = (this.Point.X == fp.X && this.Point.Y == fp.Y) ? np : fp;
				
			double cx;
			double cy;
			double r;
			if(CadCom.getArcParams(shp.X, shp.Y, ehp.X, ehp.Y, h, out cx, out cy, out r)){
				var angle = CadCom.prad(shp,new Point(cx,cy),ehp);
				var radianGrid = grid / r;
				// For h >= 0 the complementary angle is used, and the step turns the other way.
				if(h >= 0){
					angle = 2 * Math.PI - angle;
					radianGrid *= -1;
				}
				
				Vector vec;
				// When the walk starts from the stored start's far end, the rotation sign flips
				// again. Either way, the first point yielded is np.
				if((this.Point.X == fp.X && this.Point.Y == fp.Y)){
					vec = new Vector(ehp.X - cx, ehp.Y - cy);
					// 半回転させるので回転方向(＋マイナス) も判定
					radianGrid *= -1;
					
					yield return ehp;
				} else {
					vec = new Vector(shp.X - cx, shp.Y - cy);

					yield return shp;
				}
				
				double piece = r * angle;
				// For example, with r = 10, angle = π/2 and grid = 5, the length is about 15.7, so
				// cnt = 4. That gives np plus points at 5, 10 and 15 along the arc; fp itself is
				// not yielded.
				int cnt = ((int)(piece/grid)) + 1;
				for(int i=1; i<cnt; i++){
					var mtx = Matrix.Identity;
					// Matrix.RotateAt takes degrees, so the radian step is converted first.
					mtx.RotateAt((180 * (radianGrid * i)) / Math.PI, cx, cy);
					var newVec = mtx.Transform(vec);
						
					yield return new Point(cx + newVec.X, cy + newVec.Y);
				}
			}
		}
			
		/// <summary>
		/// 複製する
		/// </summary>
        /// <returns>複製したCadGeom</returns>
        public override CadGeom Clone()
        {
            // The copy carries the base fields as well as every arc field, so it compares Equal to
            // the source.
            var cloned = new GeomArc();
            cloned.Point = this.Point;
            cloned.strokeType = this.strokeType;
            cloned.isStroked = this.isStroked;
            cloned.r = this.r;
            cloned.h = this.h;
            cloned.refp = this.refp;
            cloned.revflag = this.revflag;
            cloned.reft = this.reft;
            return cloned;
        }
	}
}

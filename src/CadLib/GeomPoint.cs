using System;
using System.Collections.Generic;
using System.Windows;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 直線の図形要素
	/// </summary>
	public class GeomPoint : CadGeom
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GeomPoint"/> class.
		/// </summary>
		public GeomPoint()
		{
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
			// 最短距離を求める
			return CadCom.distLinePoint(sx, sy, ex, ey, x, y);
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
			return CadCom.distSegLinePoint(sx, sy, ex, ey, x, y);
		}
		
		/// <summary>
		/// 線と同一座標かチェック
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
			if (obj is GeomPoint)
			{
			}else{
				return false;
			}
			GeomPoint pt = (GeomPoint)obj;
			// Only the start point is compared; stroke settings are ignored, which matches the
			// hash below.
			return (this.Point == pt.Point);
		}
		
		/// <summary>
		/// ハッシュ値を返す
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash uses only Point, so objects equal by Equals always give the same hash.
			return Point.X.GetHashCode() ^ Point.Y.GetHashCode();
		}
		
		/// <summary>
		/// 分割
		/// </summary>
		/// <param name="ep">終点</param>
		/// <param name="n">分割数</param>
		public override IEnumerable<Point> divide(Point ep, int n){
			Point sp = Point;
			// 始点
			yield return Point;
			// When n is 1 or less, only the start and end points are returned.
			if(n > 1){
				for(int i=1; i<n; i++){
					int ni = n - i;
					// Point i runs from the start point toward the end: with n=4, i=1 gives 3/4
					// start + 1/4 end. So the middle points come out in order between the
					// start and end points.
					double x = (ni * sp.X + i * ep.X) / n;
					double y = (ni * sp.Y + i * ep.Y) / n;
					yield return new Point(x, y);
				}
			}
			// 終点
			yield return ep;
		}
		
		/// <summary>
		/// 分割
		/// </summary>
		/// <param name="np">近い点</param>
		/// <param name="fp">遠い点</param>
		/// <param name="grid">分割幅</param>
		public override IEnumerable<Point> rdivide(Point np, Point fp, double grid){
			Vector vec = new Vector(fp.X-np.X, fp.Y-np.Y);
			double l = vec.Length;
			// This is normalized after the length is taken, so l is still the full segment length.
			vec.Normalize();
			// 始点
			yield return np;
			
			// With l=10 and grid=3, cnt=4 yields np plus points at 3, 6 and 9; fp itself is never
			// returned. If np equals fp, Normalize leaves NaN, but cnt is 1, so only np is
			// returned.
			int cnt = (int)(l/grid) + 1;
			for(int i=1; i<cnt; i++){
				double x = np.X + grid * vec.X * i;
				double y = np.Y + grid * vec.Y * i;
				
				yield return new Point(x, y);
			}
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
			double x = po.X;
			double y = po.Y;
			CadCom.getOnLinePoint(this.Point, ep, ref x, ref y);
			return new Point(x, y);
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
			return CadCom.getNearPosOnLine(this.Point, ep, rp, ref op);
		}
		
		/// <summary>
		/// 複製する
		/// </summary>
        /// <returns>複製したCadGeom</returns>
        public override CadGeom Clone()
        {
            var cloned = new GeomPoint();
            // Point is a struct, so this copy does not share state with the original.
            cloned.Point = this.Point;
            cloned.strokeType = this.strokeType;
            cloned.isStroked = this.isStroked;
            return cloned;
        }
	}
}

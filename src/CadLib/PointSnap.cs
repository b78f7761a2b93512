/*
 * Gathers segments from geometries, stores every pairwise crossing, and moves a point onto the
 * nearest crossing within 10 times mag; updateCross must run after Add before onPoint sees new
 * crossings.
 */
using System.Collections.Generic;
using System.Windows;

namespace IxbeZo.CadLib {
	// 点スナップクラス（交点を追加できる）
	class PointSnap {
        private List<CadSegment> segs = new List<CadSegment>();
        private List<Point> crs = new List<Point>();

		public void Add( ICadGeometry cg ) {
            segs.AddRange(cg.getCadGeometry().getSegment());
		}

		/// <summary>
		/// Tests each pair once (i&lt;j), so n segments give n(n-1)/2 tests; crossings are appended
		/// without clearing, so a second call adds them again.
		/// </summary>
		public void updateCross() {
			for ( int i = 0; i < segs.Count; i++ ) {
				CadSegment l1 = segs[i];
				for ( int j = i + 1; j < segs.Count; j++ ) {
					CadSegment l2 = segs[j];
					Point[] p = CadSegment.cross( l1, l2 );
					crs.AddRange( p );
				}
			}
		}

		/// <summary>
		/// Example: mag 2 gives a 20-unit radius that then shrinks to each closer match; since
		/// &lt;= also accepts equal distance, a tie goes to the later crossing.
		/// </summary>
		public Point onPoint( Point spo, double mag ) {
			double dist = 10 * mag;
			Point? minp = null;
			foreach ( Point cp in crs ) {
				double md = CadCom.dist( spo, cp );
				if ( md <= dist ) {
					dist = md;
					minp = cp;
				}
			}
			// Returns the given point when no crossing lies within the radius.
			return minp ?? spo;
		}

	}
}

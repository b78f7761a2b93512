/*
 * Abstract vertex that holds a position plus the stroke flag and wall-deletion type of the edge
 * leaving it. Subclasses such as GeomPoint and GeomArc supply the edge math, and because a vertex
 * does not know its neighbor, the next vertex's point is passed in. The position goes to XML as
 * one culture-invariant string attribute.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// 図形の頂点。この頂点から次の頂点までの辺の形を表す
	/// </summary>
	[XmlInclude(typeof(GeomPoint)), XmlInclude(typeof(GeomArc))]
	public abstract class CadGeom
	{
		/// <summary>頂点座標</summary>
		[XmlIgnore]
		public Point Point;

		/// <summary>
		/// 頂点座標(XML入出力用)
		/// </summary>
		[XmlAttribute("Point")]
		public string xml_Point {
			get {
				TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
				// Invariant culture keeps the text independent of the locale, e.g. point (10,
				// 20.5) is written as 10,20.5.
				return tc.ConvertToInvariantString(Point);
			}
			set {
				TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
				Point = (Point)tc.ConvertFromInvariantString(value);
			}
		}

		/// <summary>辺を描くかどうか</summary>
		[XmlAttribute]
		public bool isStroked = true;

		/// <summary>辺の壁消し種別</summary>
		[XmlAttribute]
		public KabeDeleteType strokeType;

		/// <summary>
		/// 辺と点の距離を求める
		/// </summary>
		public abstract double dist(double sx, double sy, double ex, double ey, double x, double y);

		/// <summary>
		/// 辺と点の距離を求める(範囲外はnull)
		/// </summary>
		public abstract double? sdist(double sx, double sy, double ex, double ey, double x, double y);

		/// <summary>
		/// 辺をn分割した点を返す
		/// </summary>
		public abstract IEnumerable<Point> divide(Point ep, int n);

		/// <summary>
		/// 近い点から分割幅ごとの点を返す
		/// </summary>
		public abstract IEnumerable<Point> rdivide(Point np, Point fp, double grid);

		/// <summary>
		/// 指定された点に近い辺上の点を返す
		/// </summary>
		public abstract Point onPoint(Point ep, Point po);

		/// <summary>
		/// 指定された点に近い辺上の点を求める
		/// </summary>
		public abstract bool getNearPointOnLine(Point ep, Point rp, ref Point? op);

		/// <summary>
		/// 複製する
		/// </summary>
		public abstract CadGeom Clone();
	}
}

/*
 * Turns a list of site points and a list of index links over them into drawable figures for the
 * site plan. makeLines, run through modified, empties Items and rebuilds it. A two-index link
 * gives a boundary segment and a length label. A three-index link gives a height line from its
 * first point, a height label, the area symbol at the triangle's centroid and a circle around that
 * symbol. Each figure takes its link's tag, which getCadline, getLink and removeLink use to find
 * or drop it. In XML the points are stored as one string through PointListConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
    // 配置図　整地情報
    [Serializable]
    public class CadBuildingSite : CadGroup, ICadDrawable, ICadQuark
    {
        // CadElementのタグ
        public const string TagBound = "bound";
        public const string TagLink = "link";

        public delegate void dataChanged();
        [XmlIgnore]
        public dataChanged dataChangedHandler;

        [XmlIgnore]
        public List<Point> points;

        /// <summary>
        /// Round-trips the points through PointListConverter as space-separated "x,y" pairs in
        /// invariant culture, so (10,20),(100,300) becomes "10,20 100,300". Setting this property
        /// replaces the list outright.
        /// </summary>
        [XmlAttribute("Points")]
        public string xml_Point
        {
            get { PointListConverter pl = new PointListConverter(); return pl.ConvertToString(points); }
            set { System.ComponentModel.TypeConverter pl = new PointListConverter(); points = (List<Point>)pl.ConvertFromString(value); }
        }

        // point(pointsの並び順)が接続する線分の管理
        public List<CadLink> links = new List<CadLink>();

        /// <summary>
        /// Only the layers are set here. points stays null until Initialize, test or the Points
        /// attribute assigns it, and makeLines reads points.Count.
        /// </summary>
        public CadBuildingSite()
        {
            drawLayer = CadFigure.Layer.All;
            selectLayer = drawLayer;
        }

        /// <summary>
        /// Resets both lists to empty and returns this, so a new site can be built in one
        /// expression.
        /// </summary>
        public CadBuildingSite Initialize()
        {
            points = new List<Point>();
            links = new List<CadLink>();
            return this;
        }

        // デバッグ用のダミードメイン
        public CadBuildingSite test()
        {
            // points
            points = new List<Point>();
            points.Add(new Point(10, 20));
            points.Add(new Point(100, 300));
            points.Add(new Point(150, 900));
            return this;
        }

        // CadElementのタグをlinksから検索する「整地の線・距離の文字」
        private string linked(int i, int j)
        {
            // Matches only two-index links, in either order, so linked(2, 0) finds a link stored
            // as {0, 2}. It returns the first match's tag, or null when nothing matches.
            var link =
              from x in links
              where ((x.il.Length == 2) && ((x.il[0] == i && x.il[1] == j) || (x.il[0] == j && x.il[1] == i)))
              select x;
            return link.FirstOrDefault()?.tag;
        }

        // 図形を更新する
        public override void modified()
        {
            makeLines();
        }

        // 敷地線から構成される図形群
        public void makeLines()
        {
            // Items is rebuilt from scratch, so calling makeLines again does not duplicate
            // figures. Any figure that other code put into Items is dropped as well.
            Items.Clear(); // 以前の情報を破棄
            foreach (var l in links)
            {
                // A link is drawn only when both of its indices are below points.Count; any other
                // link is passed over without drawing.
                if (l.il.Length == 2 && l.il[0] < points.Count && l.il[1] < points.Count)
                { // 2点の情報である場合

                    // 整地部にできた敷地線
                    var bl = new CadLine();
                    bl.attr.PenSize = 10.0;
                    bl.attr.color = System.Windows.Media.Colors.Black;
                    bl.attr.startStyle = LineType.None;
                    bl.attr.endStyle = LineType.None;
                    bl.attr.dashCap = PenLineCap.Round;
                    bl.attr.startCap = PenLineCap.Round;
                    bl.attr.endCap = PenLineCap.Round;
                    bl.attr.isFill = false;
                    bl.drawLayer = CadFigure.Layer.Exterior;
                    var geo = new CadGeometry();
                    geo.loop = false;
                    geo.Points = new List<CadGeom>();
                    geo.Points.Add(
                        new GeomPoint()
                        {
                            Point = points[l.il[0]],
                            isStroked = true
                        }
                    );
                    geo.Points.Add(
                        new GeomPoint()
                        {
                            Point = points[l.il[1]],
                            isStroked = true
                        }
                    );
                    bl.geo = geo;
                    // The line and its label share the link's tag, so removeLink can delete both
                    // along with the link.
                    bl.tag = l.tag;
                    Items.Add(bl);
                    CadCom.lineCenter(points[l.il[0]], points[l.il[1]]);
                    CadText ct = new CadText();
                    ct.drawLayer = CadFigure.Layer.Figure;
                    ct.fontSize = 282.0;
                    ct.tag = l.tag;
                    // A length of exactly 0 shows "****". Otherwise "#####" rounds to a whole
                    // number, so 1234.6 gives "1235".
                    ct.Text = (l.length.CompareTo(0) == 0) ? "****" : l.length.ToString("#####");
                    double kakudo;
                    Point pos;
                    AnglePos(points[l.il[0]], points[l.il[1]], ct.fontSize, out kakudo, out pos);
                    // AnglePos returns degrees but the text angle is in radians, so 90 becomes
                    // π/2.
                    ct.Angle = kakudo / 180 * Math.PI;
                    ct.Location = pos;
                    Items.Add(ct);
                }
                else if (l.il.Length == 3 && l.il[0] < points.Count && l.il[1] < points.Count && l.il[2] < points.Count)
                { // 高さの情報である場合
                  // 高さの線
                    var bl = new CadLine();
                    bl.attr.PenSize = 10.0;
                    bl.attr.color = System.Windows.Media.Colors.Black;
                    bl.attr.startStyle = LineType.None;
                    bl.attr.endStyle = LineType.None;
                    bl.attr.dashCap = PenLineCap.Flat;
                    bl.attr.startCap = PenLineCap.Round;
                    bl.attr.endCap = PenLineCap.Round;
                    bl.attr.selectedPenDash = 6;
                    bl.attr.isFill = false;
                    bl.drawLayer = CadFigure.Layer.Exterior;

                    var geo = new CadGeometry();
                    geo.loop = false;
                    geo.Points = new List<CadGeom>();

                    double xx = points[l.il[0]].X, yy = points[l.il[0]].Y;
                    // xx and yy start at the apex and are passed by ref, together with the other
                    // two points, to CadCom.getOnLinePoint. The values it leaves form p2, the far
                    // end of the height line.
                    CadCom.getOnLinePoint(points[l.il[1]], points[l.il[2]], ref xx, ref yy);
                    Point p2 = new Point(xx, yy);
                    geo.Points.Add(
                        new GeomPoint()
                        {
                            Point = points[l.il[0]],
                            isStroked = true
                        }
                    );
                    geo.Points.Add(
                        new GeomPoint()
                        {
                            Point = p2,
                            isStroked = true
                        }
                    );
                    bl.geo = geo;
                    bl.tag = l.tag;
                    Items.Add(bl);
                    CadCom.lineCenter(points[l.il[0]], p2);
                    CadText ct = new CadText();
                    ct.drawLayer = CadFigure.Layer.Figure;
                    ct.fontSize = 282.0;
                    ct.tag = l.tag;
                    // A height of 0 shows "****"; otherwise up to two decimals are shown, so 3.456
                    // gives "3.46".
                    ct.Text = (l.area.HeightLen.CompareTo(0) == 0) ? "****" : l.area.HeightLen.ToString("#####.##");
                    double kakudo;
                    Point pos;
                    AnglePos(points[l.il[0]], p2, ct.fontSize, out kakudo, out pos);
                    ct.Angle = kakudo / 180 * Math.PI;
                    ct.Location = pos;
                    Items.Add(ct);

                    ct = new CadText();
                    ct.drawLayer = CadFigure.Layer.Figure;
                    ct.fontSize = 282.0;
                    ct.tag = l.tag;
                    ct.Text = l.area.Symbol;
                    // The area symbol is placed at the centroid of the triangle.
                    ct.Location = CenterOfGravity(points[l.il[0]], points[l.il[1]], points[l.il[2]]);
                    Items.Add(ct);

                    bl = new CadLine();
                    bl.drawLayer = CadFigure.Layer.Exterior;
                    bl.attr.PenSize = 10.0;
                    bl.attr.color = System.Windows.Media.Colors.Black;
                    bl.attr.dashCap = PenLineCap.Flat;
                    bl.attr.selectedPenDash = 0;
                    bl.attr.isFill = false;

                    // A circle of radius 300 is drawn around the symbol text and carries the same
                    // link tag.
                    var geo2 = circle(ct.Location, 300);
                    bl.geo = geo2;
                    bl.tag = l.tag;
                    Items.Add(bl);
                }
            }
        }

        // 円を作成
        private CadGeometry circle(Point p0, double r)
        {
            // The circle is built from two half-circle arcs through the points r to the left and
            // right of the centre. Centre (0,0) with r 300 gives (-300,0) and (300,0).
            Point p1 = new Point(p0.X + r, p0.Y); // 中心から±半径の点
            p0 = new Point(p0.X - r, p0.Y);

            var geo = new CadGeometry();
            geo.loop = true;

            double h = r; // 半円の盛り上がり部分
            var arc0 = new GeomArc();
            var arc1 = new GeomArc();
            arc0.revflag = (h > 0);

            // h starts equal to r, so for a positive radius this branch runs. arc0 then ends at
            // the right point and arc1 at the left, both with bulge -r and revflag set.
            if (h > 0)
            {
                arc0.Point = p1;
                arc1.Point = p0;
                h = -h;
            }
            else
            {
                arc0.Point = p0;
                arc1.Point = p1;
            }
            arc0.refp = new Point();
            arc0.isStroked = true;
            arc0.h = h;
            arc0.r = r;
            arc0.reft = GeomArc.refType.bulge;

            arc1.refp = new Point();
            arc1.isStroked = true;
            arc1.h = h;
            arc1.r = r;
            arc1.reft = GeomArc.refType.bulge;
            geo.Add(arc0);
            geo.Add(arc1);
            return geo;
        }

        // 重心位置を求める
        public Point CenterOfGravity(Point p0, Point p1, Point p2)
        {
            // Takes the plain average of the three vertices, so (0,0), (3,0) and (0,3) give (1,1).
            double wx = (p0.X + p1.X + p2.X) / 3;
            double wy = (p0.Y + p1.Y + p2.Y) / 3;
            return new Point(wx, wy);
        }

        // 線分の中点、中点角度、高さから求まる文字配置情報を求める 
        public void AnglePos(Point p0, Point p1, double h, out double kakudo, out Point pos)
        {
            double fDist; // 長さ
            bool first;

            // Chooses the angle so the label comes out the same whichever way the segment runs,
            // then sets it half the text height off the midpoint. With h 282, (0,0)→(100,0) takes
            // the first branch: angle 0, hdir 141, pos (50,-141). (100,0)→(0,0) takes the second
            // branch: angle 0, hdir -141, and pos is again (50,-141).
            Vector v = new Vector(p1.X - p0.X, p1.Y - p0.Y);
            fDist = v.Length;
            v.Normalize();
            if ((v.X > 0 && Math.Abs(v.Y) <= v.X) || ((v.Y < 0 && (v.Y < -Math.Abs(v.X)))))
            {
                kakudo = -Math.Atan2(-v.Y, v.X) * 180 / Math.PI;
                first = true;
            }
            else
            {
                kakudo = -Math.Atan2(v.Y, -v.X) * 180 / Math.PI;
                first = false;
            }
            double hdir = first ? h / 2 : -h / 2;
            pos = new Point(p0.X + fDist / 2 * v.X - (0 - hdir) * v.Y, p0.Y + fDist / 2 * v.Y + (0 - hdir) * v.X);
        }

        // フィルタ種別を返す
        public override int getFilterType(CadFigure.Layer layer)
        {
            return FilterType.Shikichi.MaskBit();
        }

        public CadLine getCadline()
        {
            // Returns the first item tagged TagBound, cast to CadLine, or null when there is none.
            // The cast throws if that item is some other kind of element.
            return (CadLine)Items.Where(x => x.tag.Equals(TagBound)).FirstOrDefault();
        }

        public List<CadElement> getLink()
        {
            return Items.Where(x => x.tag.Equals(TagLink)).ToList();
        }

        public void removeLink(string tag)
        {
            // Drops every figure and every link that carries the tag, keeping Items and links in
            // step without a rebuild.
            Items.RemoveAll(x => x.tag.Equals(tag));
            links.RemoveAll(x => x.tag.Equals(tag));
        }

        public int getPointIndex(Point p, double tole)
        {
            // Finds the nearest point strictly within tole. tole shrinks to each better distance,
            // so a later point must be closer to win, and a tie keeps the earlier index. With tole
            // 5 and distances 4 then 3, the result is 1; when no point is near enough, the result
            // is -1.
            int index = -1;
            for (int ii = 0; ii < points.Count; ii++)
            {
                double d = CadCom.dist(points[ii], p);
                if (d < tole)
                {
                    tole = d;
                    index = ii;
                }
            }
            return index;
        }
    };
};

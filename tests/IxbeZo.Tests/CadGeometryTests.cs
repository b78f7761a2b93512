/*
 * Exercises CadGeometry, a polygon of GeomPoint and GeomArc vertices in which each vertex starts
 * the edge to the next one and a GeomArc's h is the bulge of that edge. The same tests cover the
 * CadSegment line and arc classes and PointListConverter. They check signed area and winding,
 * reversal, containment with and without edges, picking an edge within a tolerance, and matrix
 * transforms. They also check deep cloning, dropping redundant vertices, crossing and splitting
 * segments, and reading points back from text. Square and HalfDisc build fixed shapes whose
 * answers can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IxbeZo.CadLib;
using IxbeZo.Views.Info;
using Xunit;

namespace IxbeZo.Tests
{
    public class CadGeometryTests
    {
        // Screen order top-left, top-right, bottom-right, bottom-left (Y down): clockwise.
        private static CadGeometry Square()
        {
            // loop = true closes the shape with an edge from the last vertex back to the first.
            var cg = new CadGeometry { loop = true };
            foreach (var p in new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) })
                cg.Add(new GeomPoint { Point = p });
            return cg;
        }

        // A half disc: the arc (0,0)->(10,0) with bulge 5 bulges to +Y (centre (5,0), radius 5),
        // then the chord runs back.
        private static CadGeometry HalfDisc()
        {
            var cg = new CadGeometry { loop = true };
            // A bulge of 5 is half the chord length of 10, which makes this edge a semicircle.
            cg.Add(new GeomArc { Point = new Point(0, 0), h = 5 });
            cg.Add(new GeomPoint { Point = new Point(10, 0) });
            return cg;
        }

        [Fact]
        public void VertexDistanceCountsOnlyTheSpanOrTheBulgeSide()
        {
            var line = new GeomPoint();
            // (5,3) is 3 above the span of the segment (0,0)-(10,0); (15,3) lies past its end, so
            // it gets MaxValue rather than its distance to the end point.
            Assert.Equal(3, line.dist(0, 0, 10, 0, 5, 3), 6);
            Assert.Equal(double.MaxValue, line.dist(0, 0, 10, 0, 15, 3));

            var arc = new GeomArc { h = 5 };
            // The arc's circle has centre (5,0) and radius 5, so (5,7) is 7 − 5 = 2 from it;
            // (5,−7) lies on the other side of the chord from the bulge, so it gets MaxValue.
            Assert.Equal(2, arc.dist(0, 0, 10, 0, 5, 7), 6);
            Assert.Equal(double.MaxValue, arc.dist(0, 0, 10, 0, 5, -7));
        }

        [Fact]
        public void VertexOnPointProjectsOntoTheLineOrTheCircle()
        {
            // Projecting (4,3) onto the line y = 0 drops its Y.
            Assert.Equal(new Point(4, 0), new GeomPoint { Point = new Point(0, 0) }.onPoint(new Point(10, 0), new Point(4, 3)));

            // (5,9) is moved along the ray from the centre (5,0) onto the circle of radius 5,
            // which gives (5,5).
            Point p = new GeomArc { Point = new Point(0, 0), h = 5 }.onPoint(new Point(10, 0), new Point(5, 9));
            Assert.Equal(5, p.X, 6);
            Assert.Equal(5, p.Y, 6);
        }

        [Fact]
        public void DivideGivesBothEndsAndEvenStepsOnTheEdge()
        {
            var pts = new GeomPoint { Point = new Point(0, 0) }.divide(new Point(8, 0), 4).ToList();
            Assert.Equal(new Point(0, 0), pts.First());
            Assert.Equal(new Point(8, 0), pts.Last());
            // Four parts over a length of 8 give steps of 2; the inner points are sorted first, so
            // only their values are fixed, not their order.
            Assert.Equal(new[] { 2.0, 4, 6 }, pts.Skip(1).Take(3).Select(p => p.X).OrderBy(x => x));

            var arcPts = new GeomArc { Point = new Point(0, 0), h = 5 }.divide(new Point(10, 0), 4).ToList();
            Assert.Equal(new Point(0, 0), arcPts.First());
            Assert.Equal(new Point(10, 0), arcPts.Last());
            // Only a lower bound is checked: the arc may return more points than the requested
            // division count plus one.
            Assert.True(arcPts.Count >= 5);
            // Every point lies on the circle, on the bulge side.
            Assert.All(arcPts, p => Assert.Equal(5, CadCom.dist(p, new Point(5, 0)), 6));
            Assert.All(arcPts, p => Assert.True(p.Y >= -1e-9));
        }

        [Fact]
        public void AreaIsSignedByWindingAndCountsArcBulges()
        {
            // 10 × 10 = 100, positive because the vertices run clockwise on screen.
            Assert.Equal(100, Square().area(), 6);
            Assert.True(Square().isClockwise());

            // The half disc is traced counter-clockwise on screen, so its area is negative.
            Assert.Equal(-12.5 * Math.PI, HalfDisc().area(), 6);
            Assert.False(HalfDisc().isClockwise());
        }

        [Fact]
        public void ReverseFlipsTheWindingButKeepsTheShape()
        {
            var sq = Square();
            sq.reverse();
            // Reversing the order gives (0,10), (10,10), (10,0), (0,0), so the sign of the area
            // flips and the first point changes.
            Assert.Equal(-100, sq.area(), 6);
            Assert.Equal(new Point(0, 10), sq.Points[0].Point);

            var disc = HalfDisc();
            disc.reverse();
            // The arc still bulges toward +Y after reversal, so the shape is the same half disc
            // traced the other way.
            Assert.Equal(12.5 * Math.PI, disc.area(), 6);
            Assert.True(disc.isClockwise());
            Assert.True(disc.containPoint(new Point(5, 3), false));
            Assert.False(disc.containPoint(new Point(5, -1), false));
        }

        [Fact]
        public void ReverseKeepsEachEdgesStrokeWithItsEdge()
        {
            var sq = Square();
            // Edge 1 runs (10,0)->(10,10).
            sq.Points[1].strokeType = KabeDeleteType.KanzenKaikou;
            // The stroke set on Points[1] belongs to the edge (10,0)->(10,10), which after
            // reversal runs (10,10)->(10,0) and must still carry it.
            sq.reverse();
            var seg = sq.getSegmentWithStroke().Single(s => s.strokeType == KabeDeleteType.KanzenKaikou);
            Assert.Equal(new Point(10, 10), seg.sp);
            Assert.Equal(new Point(10, 0), seg.ep);
        }

        [Fact]
        public void ContainPointHonoursEdgesArcsAndMargins()
        {
            var sq = Square();
            Assert.True(sq.containPoint(new Point(5, 5), false));
            Assert.False(sq.containPoint(new Point(15, 5), true));
            // The second argument says whether points on an edge count: (10,5) lies on the right
            // edge, so it is in with true and out with false.
            Assert.True(sq.containPoint(new Point(10, 5), true));
            Assert.False(sq.containPoint(new Point(10, 5), false));
            Assert.True(sq.containAllPoints(new List<Point> { new Point(0, 0), new Point(5, 5) }, true));
            // The corner (0,0) is on the boundary, so the whole list is contained only when edges
            // count.
            Assert.False(sq.containAllPoints(new List<Point> { new Point(0, 0), new Point(5, 5) }, false));

            // Inside by at least the margin.
            Assert.True(sq.isInsidePoint(new Point(5, 5), 1));
            // (5,0.5) is only 0.5 from the top edge, less than the margin of 1.
            Assert.False(sq.isInsidePoint(new Point(5, 0.5), 1));

            var disc = HalfDisc();
            Assert.True(disc.containPoint(new Point(5, 3), false));
            Assert.False(disc.containPoint(new Point(5, -1), false));
            // (9,4) lies on the bulge side of the chord, but it is √32 ≈ 5.66 from the centre
            // (5,0), outside the radius of 5.
            Assert.False(disc.containPoint(new Point(9, 4), false));
            // (5,5) lies on the arc itself, which counts only when edges count.
            Assert.True(disc.containPoint(new Point(5, 5), true));
        }

        [Fact]
        public void NearIndexFindsTheNearestEdgeOnlyWithinTolerance()
        {
            var sq = Square();
            // The result is the index of the vertex that starts the edge: (5,0.5) is 0.5 from edge
            // 0, (10.5,5) is 0.5 from edge 1, and the centre is 5 from every edge.
            Assert.Equal(0, sq.nearIndex(new Point(5, 0.5), 1));
            Assert.Equal(1, sq.nearIndex(new Point(10.5, 5), 1));
            Assert.Equal(-1, sq.nearIndex(new Point(5, 5), 1));
            Assert.Equal(new Point(10, 5), sq.onPoint(1, new Point(10.5, 5)));

            // An open geometry has no closing edge.
            var open = new CadGeometry();
            foreach (var p in new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10) })
                open.Add(new GeomPoint { Point = p });
            // (5,5.2) is |5 − 5.2| / √2 ≈ 0.14 from the line from (10,10) back to (0,0), but at
            // least 5 from the two open edges.
            Assert.Equal(-1, open.nearIndex(new Point(5, 5.2), 1));
            open.loop = true;
            // Once closed, the edge from vertex 2 back to vertex 0 exists, and nextIndex wraps
            // from the last vertex to 0.
            Assert.Equal(2, open.nearIndex(new Point(5, 5.2), 1));
            Assert.Equal(0, open.nextIndex(2));
        }

        [Fact]
        public void TransformMovesPointsAndScalesOrFlipsBulges()
        {
            var disc = HalfDisc();
            disc.transform(new Matrix(2, 0, 0, 2, 0, 0));
            Assert.Equal(new Point(20, 0), disc.Points[1].Point);
            // (10,8) is 8 from the new centre (10,0), inside the radius of 10, so the bulge scaled
            // with the points; with the bulge left at 5 the arc would top out at y = 5.
            Assert.True(disc.containPoint(new Point(10, 8), false));

            // A mirror keeps the arc on the same side of the chord.
            var mirrored = HalfDisc();
            mirrored.transform(new Matrix(-1, 0, 0, 1, 0, 0));
            Assert.Equal(new Point(-10, 0), mirrored.Points[1].Point);
            Assert.True(mirrored.containPoint(new Point(-5, 3), false));
            Assert.False(mirrored.containPoint(new Point(-5, -3), false));
            // The mirror turns the counter-clockwise −12.5π into a clockwise +12.5π, while the arc
            // stays on the +Y side.
            Assert.Equal(12.5 * Math.PI, mirrored.area(), 6);
        }

        [Fact]
        public void CloneIsIndependentOfTheOriginal()
        {
            var disc = HalfDisc();
            disc.NextGeometry = Square();
            // Changing the copy's points, its bulge and its NextGeometry must leave the original
            // untouched, so all three are copied rather than shared.
            var copy = disc.clone();
            copy.Points[0].Point = new Point(1, 1);
            ((GeomArc)copy.Points[0]).h = 1;
            copy.NextGeometry.Points[0].Point = new Point(2, 2);

            Assert.Equal(new Point(0, 0), disc.Points[0].Point);
            Assert.Equal(5, ((GeomArc)disc.Points[0]).h);
            Assert.Equal(new Point(0, 0), disc.NextGeometry.Points[0].Point);
            Assert.True(copy.loop);
        }

        [Fact]
        public void NormalizePointsDropsRepeatsAndStraightPointsWithTheSameStroke()
        {
            var sq = Square();
            sq.Points.Insert(1, new GeomPoint { Point = new Point(5, 0) });
            // The points are now (0,0), (5,0), (10,0), (10,0), (10,10), (0,10): one straight point
            // on the top edge and one repeat.
            sq.Points.Insert(3, new GeomPoint { Point = new Point(10, 0) });
            sq.NormalizePoints();
            Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) }, sq.Points.Select(g => g.Point));

            // A straight point that starts an edge with another stroke stays.
            var kept = Square();
            // isStroked = false gives the edge (5,0)->(10,0) a different stroke from the edge
            // (0,0)->(5,0), so (5,0) is not redundant.
            kept.Points.Insert(1, new GeomPoint { Point = new Point(5, 0), isStroked = false });
            kept.NormalizePoints();
            Assert.Equal(5, kept.Points.Count);
        }

        [Fact]
        public void SegmentsCrossOnlyWhereBothEdgesRun()
        {
            var lines = CadSegment.cross(new CadLineSegment(new Point(0, 0), new Point(10, 10)), new CadLineSegment(new Point(0, 10), new Point(10, 0)));
            Assert.Equal(new[] { new Point(5, 5) }, lines);
            // The segment ends at (4,4), before the lines meet at (5,5).
            Assert.Empty(CadSegment.cross(new CadLineSegment(new Point(0, 0), new Point(4, 4)), new CadLineSegment(new Point(0, 10), new Point(10, 0))));

            // The vertical line meets the circle twice, but the arc only on its bulge side.
            var arc = new CadArcSegment(new Point(0, 0), new Point(10, 0), 5);
            // The line x = 5 meets the circle at (5,5) and (5,−5); only (5,5) is on the bulge side
            // of the chord.
            var la = CadSegment.cross(new CadLineSegment(new Point(5, -10), new Point(5, 10)), arc);
            Assert.Single(la);
            Assert.Equal(5, la[0].X, 6);
            Assert.Equal(5, la[0].Y, 6);

            // Both circles have radius 5 with centres (5,0) and (10,0), so they meet where x = 7.5
            // and y = ±√(25 − 6.25) = ±√18.75; only the positive point is on both arcs.
            var aa = CadSegment.cross(arc, new CadArcSegment(new Point(5, 0), new Point(15, 0), 5));
            Assert.Single(aa);
            Assert.Equal(7.5, aa[0].X, 6);
            Assert.Equal(Math.Sqrt(18.75), aa[0].Y, 6);
        }

        [Fact]
        public void DividesSplitsAtCrossPointsInOrderAndKeepsStroke()
        {
            var line = new CadLineSegment(new Point(0, 0), new Point(10, 0)) { isStroked = false, strokeType = KabeDeleteType.KabeDelete };
            line.crossPoints.Add(new Point(7, 0));
            line.crossPoints.Add(new Point(3, 0));
            // The cross points were added as 7 then 3, but the pieces come out ordered from sp:
            // 0–3, 3–7, 7–10.
            var parts = line.divides().ToList();
            Assert.Equal(new[] { 0.0, 3, 7 }, parts.Select(s => s.sp.X));
            Assert.Equal(new[] { 3.0, 7, 10 }, parts.Select(s => s.ep.X));
            Assert.All(parts, s => Assert.False(s.isStroked));
            Assert.All(parts, s => Assert.Equal(KabeDeleteType.KabeDelete, s.strokeType));

            // Arc pieces stay on the same circle, each on its own half of the arc.
            var arc = new CadArcSegment(new Point(0, 0), new Point(10, 0), 5);
            arc.crossPoints.Add(new Point(5, 5));
            // Splitting at the top (5,5) leaves two quarter arcs of the same circle.
            var arcs = arc.divides().Cast<CadArcSegment>().ToList();
            Assert.Equal(2, arcs.Count);
            Assert.All(arcs, a => Assert.Equal(5, a.r, 6));
            Assert.All(arcs, a => Assert.Equal(0, CadCom.dist(a.cp, new Point(5, 0)), 6));
            Assert.True(arcs[0].repPoint().X < 5 && arcs[1].repPoint().X > 5);
            Assert.All(arcs, a => Assert.True(a.repPoint().Y > 0));
        }

        // The drawing XML keeps points as text. An empty site outline (the 敷地 tool adds one) and a
        // drawing saved under a comma-decimal culture both read back.
        [Fact]
        public void PointTextReadsBackWhenEmptyAndUnderACommaDecimalCulture()
        {
            var converter = new PointListConverter();
            // An empty list must round-trip too, not only lists that hold points.
            Assert.Empty((List<Point>)converter.ConvertFromString(converter.ConvertToString(new List<Point>())));

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes 1.5 as "1,5", so the round trip holds only if the point text does
                // not depend on the thread culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var points = new List<Point> { new Point(1.5, 2), new Point(-3, 4.25) };
                Assert.Equal(points, (List<Point>)converter.ConvertFromString(converter.ConvertToString(points)));
                // Setting xml_Point from another vertex's text makes the new vertex parse that
                // text back into Point.
                var vertex = new GeomPoint { xml_Point = new GeomPoint { Point = new Point(1.5, -2.25) }.xml_Point };
                Assert.Equal(new Point(1.5, -2.25), vertex.Point);
            }
            finally
            {
                // Restores the thread culture so that later tests on this thread are not affected.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

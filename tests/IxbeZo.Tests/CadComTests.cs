/*
 * Checks the CadCom geometry helpers against hand-solved cases: offsetting a square inward, the
 * corner point of two offset legs, crossings of segments and of infinite lines, and the crossing
 * points of two circles.
 */
using System.Windows;
using Xunit;

namespace IxbeZo.Tests
{
    public class CadComTests
    {
        [Fact]
        public void OffsetPolygonMovesEverySideOfASquareInwardByTheSameDistance()
        {
            var square = new[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) };

            // The square's vertices run clockwise on screen, and with this order a positive
            // distance gives the inner polygon, so every corner moves 10 along both axes.
            Point[] inner = CadCom.offsetPolygon(square, 10);

            Assert.Equal(new[] { new Point(10, 10), new Point(90, 10), new Point(90, 90), new Point(10, 90) }, inner);
        }

        [Fact]
        public void OffsetPointMeetsTheTwoOffsetLegsAtTheCorner()
        {
            // A right-angle corner at the origin: the leg to (100,0) moved 10 to its right (y = -10)
            // and the leg to (0,100) moved 10 (x = -10) meet at (-10,-10).
            Point p = CadCom.offsetPoint(new Point(0, 100), new Point(0, 0), new Point(100, 0), 10, 10);

            Assert.Equal(-10, p.X, 3);
            Assert.Equal(-10, p.Y, 3);
        }

        [Fact]
        public void IntersectionPointCountsOnlyCrossingsWithinBothSegments()
        {
            var cp = new Point();
            // The diagonals y = x and x + y = 10 cross at (5,5); cp is passed by ref and receives
            // that point.
            Assert.True(CadCom.intersectionPoint(new Point(0, 0), new Point(10, 10), new Point(0, 10), new Point(10, 0), ref cp));
            Assert.Equal(new Point(5, 5), cp);

            // Touching at an end point counts.
            Assert.True(CadCom.intersectionPoint(new Point(0, 0), new Point(10, 0), new Point(10, 0), new Point(10, 5), ref cp));
            Assert.Equal(new Point(10, 0), cp);

            // Parallel, and crossing beyond the end of a segment.
            Assert.False(CadCom.intersectionPoint(new Point(0, 0), new Point(10, 0), new Point(0, 5), new Point(10, 5), ref cp));
            // The lines would meet at (5,5), past the end (4,4) of the first segment, so no
            // crossing is reported.
            Assert.False(CadCom.intersectionPoint(new Point(0, 0), new Point(4, 4), new Point(0, 10), new Point(10, 0), ref cp));
        }

        [Fact]
        public void CrossPointExtendsTheLinesButRefusesParallelOnes()
        {
            var cp = new Point();
            // These are the same two segments that fail above, but crossPoint extends them into
            // lines, so it finds (5,5).
            Assert.True(CadCom.crossPoint(new Point(0, 0), new Point(4, 4), new Point(0, 10), new Point(10, 0), ref cp));
            Assert.Equal(5, cp.X, 6);
            Assert.Equal(5, cp.Y, 6);

            Assert.False(CadCom.crossPoint(new Point(0, 0), new Point(10, 0), new Point(0, 5), new Point(10, 5), ref cp));
        }

        [Fact]
        public void CircleIntersectionsAreBothPointsOrNone()
        {
            // Both circles have radius 5 and their centres are 8 apart, so they meet on the line x
            // = 4, where 4² + 3² = 25 gives y = ±3.
            Point[] pts = CadCom.crossCircleAndCircle(new Point(0, 0), 5, new Point(8, 0), 5);
            Assert.Equal(2, pts.Length);
            Assert.Contains(new Point(4, 3), pts);
            Assert.Contains(new Point(4, -3), pts);

            // Radii 1 and 1 add up to less than the distance 8 between the centres, which gives an
            // empty array rather than null.
            Assert.Empty(CadCom.crossCircleAndCircle(new Point(0, 0), 1, new Point(8, 0), 1));
        }
    }
}

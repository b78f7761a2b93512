using System.Windows;
using IxbeZo.CadLib;
using IxbeZo.Views.Info;
using Xunit;

namespace IxbeZo.Tests
{
    public class HeyaUnitTypeTests
    {
        [Fact]
        public void RoomLabelAreaFollowsTheDrawingUnit()
        {
            // A 3640 x 2730 floor drawn clockwise (Y down); its area is the room's size.
            var floor = new CadGeometry { loop = true };
            foreach (var p in new[] { new Point(0, 0), new Point(3640, 0), new Point(3640, 2730), new Point(0, 2730) })
                floor.Add(new GeomPoint { Point = p });
            double area = System.Math.Abs(floor.area());

            Assert.Equal("9.94", ((int)HeyaUnitType.SquareMeter).AreaText(area, 910));
            // 帖 counts module x 2 modules: 9937200 / 1656200 = 6.
            Assert.Equal("6", ((int)HeyaUnitType.Normal).AreaText(area, 910));
        }
    }
}

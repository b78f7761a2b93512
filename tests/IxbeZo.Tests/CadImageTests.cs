using System;
using System.Windows;
using System.Windows.Media;
using Xunit;

namespace IxbeZo.Tests
{
    // CadImage itself overrides members typed on PresentationCore and does not load under Mono,
    // so its transform is followed through CadCom.transformBox, which it calls.
    public class CadImageTests
    {
        [Fact]
        public void HorizontalLineRotateLevelsThePictureAboutTheFirstPointAndMirrorKeepsItUpright()
        {
            // A picture turned 30 degrees; the line picked along its top edge starts at p0.
            var location = new Point(100, 50);
            double width = 400, height = 200, angle = 30;
            var p0 = new Point(40, 20);
            // RotateCommand turns by minus the line's angle about p0 (translate, rotate, translate back).
            var mt = Matrix.Identity;
            mt.RotateAt(-30, p0.X, p0.Y);

            CadCom.transformBox(mt, ref location, ref width, ref height, ref angle);

            Assert.Equal(0, angle, 6);
            Assert.Equal(400, width, 6);
            Assert.Equal(200, height, 6);
            double r = -30 * Math.PI / 180;
            Assert.Equal(40 + 60 * Math.Cos(r) - 30 * Math.Sin(r), location.X, 6);
            Assert.Equal(20 + 60 * Math.Sin(r) + 30 * Math.Cos(r), location.Y, 6);

            // A move and scale keeps the angle and scales both sides.
            mt = Matrix.Identity;
            mt.Scale(2, 2);
            mt.Translate(10, 0);
            CadCom.transformBox(mt, ref location, ref width, ref height, ref angle);
            Assert.Equal(0, angle, 6);
            Assert.Equal(800, width, 6);
            Assert.Equal(400, height, 6);

            // 反転 mirrors about a vertical line: the picture covers the mirrored place, upright.
            var before = location;
            CadCom.transformBox(new Matrix(-1, 0, 0, 1, 0, 0), ref location, ref width, ref height, ref angle);
            Assert.Equal(0, angle, 6);
            Assert.Equal(-before.X - 800, location.X, 6);
            Assert.Equal(before.Y, location.Y, 6);
        }
    }
}

using System.Windows;
using IxbeZo.ViewModels;
using Xunit;

namespace IxbeZo.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void SiteCornerMatchesAClickOnItsOwnPositionOnly()
        {
            // The polygon input closes when a click lands on the first corner (points[0].Equals(mouse)).
            var first = new ShikichiUserControlViewModel.Coordinate(100, 200, 0);

            Assert.True(first.Equals(new Point(100, 200)));
            Assert.False(first.Equals(new Point(200, 100)));

            // A copy kept for undo is a separate corner, not the same one.
            var copy = new ShikichiUserControlViewModel.Coordinate(first);
            Assert.False(first.Equals(copy));
            Assert.Equal(first.Point, copy.Point);
        }
    }
}

/*
 * Checks that CadArea halves the product of its two lengths after rounding each, and that a length
 * change as small as 4.126 to 4.12605 raises no PropertyChanged event.
 */
using System.Collections.Generic;
using IxbeZo.CadLib;
using Xunit;

namespace IxbeZo.Tests
{
    public class CadAreaTests
    {
        [Fact]
        public void TriangleAreaFollowsItsLengthsAndIgnoresTinyChanges()
        {
            // 4.126 rounds to 4.13, and 4.13 × 3 / 2 = 6.195.
            var area = new CadArea { BaseLen = 4.126, HeightLen = 3 };
            var changed = new List<string>();
            area.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Each length is rounded to two decimals before halving the product.
            Assert.Equal(6.195, area.Area, 6);

            area.BaseLen = 4.12605;
            Assert.Empty(changed);

            area.BaseLen = 10;
            Assert.Equal(new[] { "BaseLen", "Area" }, changed);
            Assert.Equal(15, area.Area, 6);
        }
    }
}

using System.Collections.Generic;
using System.Collections.Specialized;
using IxbeZo.Utils;
using Xunit;

namespace IxbeZo.Tests
{
    public class AutoSaveTests
    {
        [Fact]
        public void TitleToFileMapSurvivesTheSettingsRoundTrip()
        {
            // The autosave tick keeps "title:file" lines in Settings.AutoSave, so each tab keeps
            // overwriting its own temp file. Only the first colon separates title and file.
            var map = new Dictionary<string, string> { { "図面1", "a1b2.mdzx" }, { "敷地", @"C:\tmp\x.mdzx" } };

            StringCollection lines = map.ToStringCollection();
            Assert.Equal("図面1:a1b2.mdzx", lines[0]);

            Dictionary<string, string> back = lines.ToDictionary();
            Assert.Equal(map, back);
            Assert.Empty(new StringCollection().ToDictionary());
        }
    }
}

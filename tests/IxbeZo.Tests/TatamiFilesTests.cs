using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IxbeZo.Data;
using Xunit;

namespace IxbeZo.Tests
{
    // CadHatching.getTatamiData and CadFigure.Load touch PresentationCore types and do not run
    // under Mono, so the files drawTatami looks for are read as XML here.
    [Collection("DataDirectory")]
    public class TatamiFilesTests : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void FirstOpenWritesEveryTatamiFigureWithItsLongSideAlongX()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            DBAccess.GetUserConnectionString();

            // Each name getTatamiData gives, with the long to short ratio and mat count it is given for.
            var names = new (string name, double ratio, double jou)[] {
                ("2畳", 1, 2), ("3畳", 1.5, 3), ("4畳", 2, 4), ("4.5畳", 1, 4.5), ("4.5畳R", 1, 4.5), ("5畳", 2.5, 5),
                ("6畳", 4 / 3.0, 6), ("7.5畳", 5 / 3.0, 7.5), ("8畳", 1, 8), ("9畳", 2, 9), ("10畳", 1.25, 10) };
            // 右巴 (4.5畳R) reads the 畳 folder only.
            var files = names.Select(x => (folder: "Tatami", x.name, x.ratio, x.jou))
                .Concat(names.Where(x => x.name != "4.5畳R").Select(x => (folder: "RyukyuTatami", x.name, x.ratio, x.jou)));
            foreach (var f in files)
            {
                var root = XDocument.Load(Path.Combine(dataDir, f.folder, f.name + ".fig")).Root;
                Assert.Equal("CadFigure", root.Name.LocalName);
                var points = root.Descendants("CadGeom").Select(x => x.Attribute("Point").Value.Split(',').Select(double.Parse).ToArray()).ToList();
                double width = points.Max(p => p[0]) - points.Min(p => p[0]);
                double height = points.Max(p => p[1]) - points.Min(p => p[1]);
                // drawTatami stretches the figure's bound onto the room, long side on X.
                Assert.Equal(f.ratio, width / height, 6);
                // The placeholders are drawn in modules of 910; one mat is 1 by 2 modules.
                Assert.Equal(f.jou * 2, width * height / (910.0 * 910.0), 6);
            }
        }
    }
}

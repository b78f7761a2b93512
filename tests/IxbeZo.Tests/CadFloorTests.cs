/*
 * Checks CadDoc.setFloors with floor_list rows: rows with Available 1 become floors whose name
 * FloorName derives from Seq, and rows with 0 are dropped. Figures that are not floors stay, and
 * the shown figure moves to the first floor when its own floor is removed.
 */
using System.Linq;
using System.Runtime.Serialization;
using IxbeZo.CadLib;
using IxbeZo.Data;
using Xunit;

namespace IxbeZo.Tests
{
    public class CadFloorTests
    {
        private static FloorList Row(int seq, int available)
        {
            return new FloorList { Seq = seq, Available = available };
        }

        [Fact]
        public void FloorSettingsAddChosenFloorsWithTheirSeqAndDropTheOthers()
        {
            // CadSetting のコンストラクタは WPF の色を使うので、Mono では値の無い設定で作る
            var cad = new CadDoc((CadSetting)FormatterServices.GetUninitializedObject(typeof(CadSetting)), false);
            // 新しい図面の1階は floor_list の4 (ベーシックの既定の階、階コピーの1階)
            Assert.Equal("1階", cad.Figure.name);
            Assert.Equal(4, cad.Figure.floorSeq);
            // Adds a 敷地 figure, so the later check can see that setFloors keeps a figure that is
            // not a floor.
            cad.getFigure("敷地");

            cad.setFloors(new[] { Row(3, 1), Row(4, 0), Row(5, 1) });

            Assert.Equal(new[] { "地下1階", "2階" }, cad.Floors.Select(x => x.name));
            Assert.Equal(new[] { 3, 5 }, cad.Floors.Select(x => x.floorSeq));
            Assert.Contains(cad.figures, x => x.name == "敷地");
            // 表示中の1階が除かれたので最初の階を表示する
            Assert.Same(cad.Floors.First(), cad.Figure);
            // Seq 4 is 1階 and seq 5 is 2階, so seq 13 is 13 − 3 = 10階; below seq 4 the floors count
            // down as basements, so seq 1 is 地下 4 − 1 = 3階.
            Assert.Equal("10階", CadDoc.FloorName(13));
            Assert.Equal("地下3階", CadDoc.FloorName(1));

            // 使う階が1つも無ければ図面は変わらない
            cad.setFloors(new[] { Row(3, 0), Row(5, 0) });
            // These are still the two floors from the previous call.
            Assert.Equal(2, cad.Floors.Count());
        }
    }
}

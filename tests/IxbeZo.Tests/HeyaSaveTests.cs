/*
 * Drives HeyaOtherControllerViewModel.SaveHeya over a user database made fresh in a temporary
 * folder; the constructor points DataDirectory there and loads SettingsStorage, whose setting,
 * room list and group list give the current style, groups and existing rooms. PanelRoom holds the
 * panel's values, while the view model's RoomGroup and HeyaListText give the chosen group and the
 * typed name. Tests check the free name and sub-seq given within a group, the favourite order
 * given in the favourites group, and that a missing group or blank name writes nothing.
 */
using System;
using System.IO;
using System.Linq;
using IxbeZo.Custom;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;
using Xunit;

namespace IxbeZo.Tests
{
    /// <summary>
    /// The room panel's 部屋登録: the panel's values saved as a room type, over a temporary data folder.
    /// </summary>
    [Collection("DataDirectory")]
    public class HeyaSaveTests : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));

        public HeyaSaveTests()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            // SettingsStorage is a shared instance, so each test loads it again after SetData to
            // read its own database rather than the previous test's.
            SettingsStorage.Instance.Load();
        }

        public void Dispose()
        {
            Directory.Delete(dataDir, true);
        }

        private static RoomList PanelRoom()
        {
            // These are the values compared against the saved row below; Floor_color is not
            // checked.
            return new RoomList
            {
                Room_name = "洋室", Size_disp = (int)HeyaNameType.ShowAll, Color = 0xFF336699, Floor_color = 0xFF000000,
                Floor_style = (int)HatchingStyleType.Tatami, Wall = (int)KabeType.Tesuri, Texture = 1, Image_path = @"Texture\白.png",
            };
        }

        [Fact]
        public void SavedRoomTypeJoinsTheChosenGroupOfTheCurrentStyleUnderAFreeName()
        {
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;
            // The highest sub-seq in the current style; saved rooms are expected one and two above
            // it.
            int lastSubSeq = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).Max(x => x.Sub_seq);
            var group = SettingsStorage.Instance.UserRoomGroupList.First(x => x.Group_id == 1);
            // The name box holds the loaded room type's name, which group 1 already has.
            var vm = new HeyaOtherControllerViewModel { RoomGroup = group, HeyaListText = "洋室" };

            Assert.True(vm.SaveHeya(PanelRoom()));
            // The second save finds both the plain name and "（1）" taken, so it gets "（2）".
            Assert.True(vm.SaveHeya(PanelRoom()));

            // The store is read again, so the room list reloaded next shows both.
            var saved = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq && x.Sub_seq > lastSubSeq).OrderBy(x => x.Sub_seq).ToList();
            Assert.Equal(new[] { "洋室（1）", "洋室（2）" }, saved.Select(x => x.Room_disp_name));
            Assert.Equal(new[] { lastSubSeq + 1, lastSubSeq + 2 }, saved.Select(x => x.Sub_seq));
            // Read straight from the database rather than the storage, to show the row was written
            // with these columns.
            var room = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString()).Single(x => x.Seq == seq && x.Sub_seq == lastSubSeq + 1);
            Assert.Equal(1, room.Group_id);
            // A room saved into an ordinary group gets no favourite order.
            Assert.Equal(0, room.Favorite);
            Assert.Equal("洋室", room.Room_name);
            Assert.Equal((int)HeyaNameType.ShowAll, room.Size_disp);
            Assert.Equal(0xFF336699u, room.Color);
            Assert.Equal((int)HatchingStyleType.Tatami, room.Floor_style);
            Assert.Equal((int)KabeType.Tesuri, room.Wall);
            Assert.Equal(1, room.Texture);
            Assert.Equal(@"Texture\白.png", room.Image_path);
        }

        [Fact]
        public void RoomTypeSavedAsFavoriteComesAfterTheOtherFavorites()
        {
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;
            // The highest favourite order in the style; the new favourite is expected just above
            // it.
            int lastFavorite = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).Max(x => x.Favorite);
            var vm = new HeyaOtherControllerViewModel { RoomGroup = new RoomGroupList { Group_id = 0, Group_name = "お気に入り" }, HeyaListText = "洋室" };

            Assert.True(vm.SaveHeya(PanelRoom()));

            // The name is free among the favourites, though group 1 has it.
            var room = SettingsStorage.Instance.UserRoomList.Single(x => x.Seq == seq && x.Group_id == 0);
            Assert.Equal("洋室", room.Room_disp_name);
            // If the highest order was 3, the new room gets 4.
            Assert.Equal(lastFavorite + 1, room.Favorite);
        }

        [Fact]
        public void NoGroupChosenOrNoNameSavesNothing()
        {
            int count = SettingsStorage.Instance.UserRoomList.Count;
            var group = SettingsStorage.Instance.UserRoomGroupList.First();

            // Group id -1 is the placeholder entry, which counts as no group chosen.
            Assert.False(new HeyaOtherControllerViewModel { RoomGroup = new RoomGroupList { Group_id = -1, Group_name = "選択してください" }, HeyaListText = "洋室" }.SaveHeya(PanelRoom()));
            // A name of only whitespace counts as no name.
            Assert.False(new HeyaOtherControllerViewModel { RoomGroup = group, HeyaListText = " " }.SaveHeya(PanelRoom()));

            // The database count equals the storage count taken before, so neither call wrote a
            // row.
            Assert.Equal(count, DBAccess.SelectRoomList(DBAccess.GetUserConnectionString()).Count);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using Xunit;

namespace IxbeZo.Tests
{
    /// <summary>
    /// The room style dialog's 保存 and the backstage room setting, over a temporary data folder.
    /// </summary>
    [Collection("DataDirectory")]
    public class RoomStyleTests : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string cs;

        public RoomStyleTests()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            cs = DBAccess.GetUserConnectionString();
            SettingsStorage.Instance.Load();
        }

        public void Dispose()
        {
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void SaveWritesEveryValueTheRoomEditorChanges()
        {
            // The dialog edits copies of the current style's rooms and 保存 writes them all back.
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;
            var rooms = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).Select(x => (RoomList)x.Clone()).ToList();
            var room = rooms[1];
            room.Color = 0xFF336699;
            room.Floor_color = 0x80FFEEDD;
            room.Floor_style = (int)HatchingStyleType.Tatami;
            room.Wall = (int)KabeType.Tesuri;
            room.Texture = 1;
            room.Image_path = @"Texture\a.png";
            room.Size_disp = (int)HeyaNameType.Hidden;
            room.Group_id = 2;

            Assert.NotNull(DBAccess.UpdateRoomLists(cs, rooms, seq));
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(cs);

            var saved = SettingsStorage.Instance.UserRoomList.Single(x => x.Seq == seq && x.Sub_seq == room.Sub_seq);
            Assert.Equal(0xFF336699u, saved.Color);
            Assert.Equal(0x80FFEEDDu, saved.Floor_color);
            Assert.Equal((int)HatchingStyleType.Tatami, saved.Floor_style);
            Assert.Equal((int)KabeType.Tesuri, saved.Wall);
            Assert.Equal(1, saved.Texture);
            Assert.Equal(@"Texture\a.png", saved.Image_path);
            Assert.Equal((int)HeyaNameType.Hidden, saved.Size_disp);
            Assert.Equal(2, saved.Group_id);
            Assert.Equal(rooms[0].Color, SettingsStorage.Instance.UserRoomList.Single(x => x.Seq == seq && x.Sub_seq == rooms[0].Sub_seq).Color);
        }

        [Fact]
        public void RoomSettingShownAgainListsAStyleDuplicatedMeanwhile()
        {
            var vm = new HeyaSettingViewModel();
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;

            // 複製 in the room style dialog: a new style, then the store is read again.
            var style = new RoomListName { List_seq = 2, List_name = "new", Disp_code = 2, Base_seq = seq };
            Assert.NotNull(DBAccess.UpdateRoomListName(cs, style, SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).ToList()));
            SettingsStorage.Instance.UserRoomListName = DBAccess.SelectRoomListName(cs);
            Assert.DoesNotContain(vm.RoomListNames, x => x.List_name == "new");

            // Shown again, the setting lists it, and the selected style is an item of the new list.
            vm.Initialize();
            Assert.Contains(vm.RoomListNames, x => x.List_name == "new");
            Assert.Contains(vm.RoomListName, vm.RoomListNames);
            Assert.Equal(seq, vm.RoomListName.List_seq);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using IxbeZo.Constants;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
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
        public void StyleSaveKeepsATextureChosenFromTheTextureFolder()
        {
            // 画像選択 lists the data folder's Texture folder; the room keeps the chosen file relative to the data folder.
            string chosen = Directory.GetFiles(Path.Combine(dataDir, CommonConst.TEXTURE_FOLDER)).First();
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;
            var rooms = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).Select(x => (RoomList)x.Clone()).ToList();
            rooms[1].Texture = 1;
            rooms[1].Image_path = Path.Combine(CommonConst.TEXTURE_FOLDER, Path.GetFileName(chosen));

            // 保存 writes the style's rooms and reads the store again.
            Assert.NotNull(DBAccess.UpdateRoomLists(cs, rooms, seq));
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(cs);

            var saved = SettingsStorage.Instance.UserRoomList.Single(x => x.Seq == seq && x.Sub_seq == rooms[1].Sub_seq);
            Assert.Equal(1, saved.Texture);
            Assert.Equal(chosen, Path.Combine(dataDir, saved.Image_path));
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

using System;
using System.IO;
using System.Linq;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using Xunit;

namespace IxbeZo.Tests
{
    /// <summary>
    /// The backstage room setting, over a temporary data folder.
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

using System;
using System.IO;
using System.Linq;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using Xunit;

namespace IxbeZo.Tests
{
    [Collection("DataDirectory")]
    public class SettingsStorageTests : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void LoadFillsTheDefaultAndUserSlotsFromTheShippedDatabases()
        {
            // Start-up points DataDirectory at the data folder; with no database there, DBAccess
            // creates both from the shipped defaults.
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);

            var storage = SettingsStorage.Instance;
            storage.Load();

            Assert.Equal(1, storage.DefaultSetting.Available);
            Assert.Equal(1, storage.UserSetting.Available);
            Assert.NotNull(storage.UserSettingImage);
            Assert.Contains(storage.DefaultRoomList, x => x.Seq == storage.UserSetting.Room_list_seq);
            Assert.Contains(storage.UserRoomListName, x => x.List_seq == storage.UserSetting.Room_list_seq);
            Assert.NotEmpty(storage.UserRoomGroupList);
            Assert.NotEmpty(storage.UserTateguList);
            Assert.Equal(13, storage.UserFloorList.Count(x => x.Available == 1));
            // No furniture ships: its lists are empty, not null, since the furniture panels read them at start.
            Assert.Empty(storage.UserBihinGroupList);
            Assert.Empty(storage.UserBihinList);
        }

        [Fact]
        public void StairSettingShowsTheStoredArrow()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            var storage = SettingsStorage.Instance;
            storage.Load();
            var setting = storage.UserSetting;
            setting.Kaidan_arrow = 1;
            DBAccess.UpdateSetting(DBAccess.GetUserConnectionString(), setting);
            storage.Load();

            // The backstage stair setting starts checked, so its 更新 writes the stored 1 back.
            Assert.True(new KaidanSettingViewModel().IsCheckedArrow);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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
        }

        [Fact]
        public void FirstLoadListsTheShippedItemsUnderEachPanelsFilterWithTheirFiles()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            var storage = SettingsStorage.Instance;
            storage.Load();
            var groups = storage.UserBihinGroupList;
            var items = storage.UserBihinList;

            // 備品: the panel starts on group 1 of tab 0; each of its group buttons needs an icon (ids 1-14).
            Assert.Contains(groups, x => x.Group_id == 1 && x.Gaikou == 0 && x.Tab_code == 0);
            Assert.All(groups.Where(x => x.Gaikou == 0 && (x.Tab_code == 0 || x.Tab_code == 1)), x => Assert.InRange(x.Group_id, 1, 14));
            Assert.Contains(items, x => x.Group_id == 1 && x.Visibility == 1 && x.Kaidan != 1);
            // 外構: the first group whose gaikou flag is 1.
            var gaikou = groups.Where(x => x.Gaikou == 1).OrderBy(x => x.Disp_code).First();
            Assert.Contains(items, x => x.Group_id == gaikou.Group_id && x.Visibility == 1 && x.Kaidan != 1);
            // 方位 and the 階段 部品 tab.
            Assert.Contains(items, x => x.Houi == 1);
            Assert.Contains(items, x => x.Kaidan == 1);

            // Every listed figure, each column radio's figure and a texture are in the data folder.
            var figures = items.Select(x => x.Path.Replace('\\', Path.DirectorySeparatorChar))
                .Concat(new[] { "柱", "ポーチ柱", "床柱", "管柱", "階段柱", "通し柱" }.Select(x => Path.Combine("柱", x + ".fig")));
            Assert.All(figures, x => Assert.Equal("CadFigure", XDocument.Load(Path.Combine(dataDir, x)).Root.Name.LocalName));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(dataDir, "Texture")));
            Assert.True(Directory.Exists(Path.Combine(dataDir, "追加備品")));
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

        [Fact]
        public void BihinListDialogShowsAHiddenItemAndDeletesAnAddedOne()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            var cs = DBAccess.GetUserConnectionString();
            // An item saved from the part edit mode without a list row comes in hidden (visibility 0).
            DBAccess.InsertBihinList(cs, new BihinList { Bihin_name = "hidden", Path = @"追加備品\hidden.fig", Group_id = 1 });
            DBAccess.InsertBihinList(cs, new BihinList { Bihin_name = "added", Path = @"追加備品\added.fig", Group_id = 1, Visibility = 1 });
            var storage = SettingsStorage.Instance;
            storage.Load();

            // The dialog opens on group 1; a shipped item cannot be deleted, an added one can.
            var vm = new BihinDialogViewModel();
            vm.SetVisibility(vm.HiddenList.Single(x => x.Bihin_name == "hidden"), true);
            vm.SelectedItem = vm.VisibleList.Single(x => x.Bihin_name == "テーブル");
            Assert.False(vm.IsDeletable);
            vm.SelectedItem = vm.VisibleList.Single(x => x.Bihin_name == "added");
            Assert.True(vm.IsDeletable);
            vm.Delete();
            Assert.DoesNotContain(vm.VisibleList, x => x.Bihin_name == "added");
            Assert.True(vm.Save());

            // OK wrote the user database and reread the list the panels are rebuilt from.
            var rows = DBAccess.SelectBihinList(cs);
            Assert.Equal(1, rows.Single(x => x.Bihin_name == "hidden").Visibility);
            Assert.DoesNotContain(rows, x => x.Bihin_name == "added");
            Assert.Contains(storage.UserBihinList, x => x.Bihin_name == "hidden" && x.Group_id == 1 && x.Visibility == 1);
            Assert.DoesNotContain(storage.UserBihinList, x => x.Bihin_name == "added");
        }
    }
}

/*
 * Exercises DBAccess against databases created in a fresh temporary folder for each test: the
 * constructor points the process-wide DataDirectory at that folder and asks for the user
 * connection string, after which default.db and user.db are there. Tests read the shipped setting
 * and room data, update the setting row, add and rename furniture rows, and copy, save, mark and
 * delete a room style, each checking by reading the store again. The DataDirectory collection
 * keeps these classes from running in parallel, since they all change that one AppDomain value.
 */
using System;
using System.IO;
using System.Linq;
using IxbeZo.Data;
using Xunit;

namespace IxbeZo.Tests
{
    /// <summary>
    /// DBAccess over a user database created from the shipped defaults in a temporary data folder.
    /// </summary>
    [Collection("DataDirectory")]
    public class DBAccessTests : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string cs;

        public DBAccessTests()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            // Called only after SetData, so the connection string and the database files resolve
            // to this test's folder.
            cs = DBAccess.GetUserConnectionString();
        }

        public void Dispose()
        {
            // The recursive delete takes both database files with the folder.
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void FirstOpenCreatesTheDatabaseWithTheShippedDefaults()
        {
            Assert.True(File.Exists(Path.Combine(dataDir, "default.db")));
            Assert.True(File.Exists(Path.Combine(dataDir, "user.db")));

            var setting = DBAccess.SelectSetting(cs);
            Assert.Equal(1, setting.Available);
            Assert.Equal(200, setting.Room_pitch);
            // The setting's style seq must name an existing style that has rooms, or the style
            // lookups elsewhere find nothing.
            Assert.Contains(DBAccess.SelectRoomListName(cs), x => x.List_seq == setting.Room_list_seq);
            Assert.NotEmpty(DBAccess.SelectRoomList(cs).Where(x => x.Seq == setting.Room_list_seq));
            Assert.NotEmpty(DBAccess.SelectRoomGroupList(cs));
            // The shipped furniture is in both tables, so Conversion finds them filled and imports nothing.
            Assert.NotNull(DBAccess.SelectBihinGroupList(cs));
            Assert.NotNull(DBAccess.SelectBihinList(cs));
        }

        [Fact]
        public void UpdateSettingWritesTheRowAndReturnsItReadAgain()
        {
            var setting = DBAccess.SelectSetting(cs);
            setting.Room_pitch = 300;
            setting.Aws_user_name = "user";
            setting.Aws_use_cloud = 1;

            var updated = DBAccess.UpdateSetting(cs, setting);

            Assert.Equal(300, updated.Room_pitch);
            Assert.Equal("user", DBAccess.SelectSetting(cs).Aws_user_name);
            Assert.Equal(1, DBAccess.SelectSetting(cs).Aws_use_cloud);
        }

        [Fact]
        public void InsertBihinListAssignsSeqAndUpdateBihinListChangesThatRow()
        {
            // Seq is taken as one above the current maximum, in insert order, so the two new rows
            // are expected at last + 1 and last + 2.
            var last = DBAccess.SelectBihinList(cs).Max(x => x.Seq);
            Assert.True(DBAccess.InsertBihinList(cs, new BihinList { Bihin_name = "a", Path = @"追加備品\a.fig", Group_id = 1 }));
            Assert.True(DBAccess.InsertBihinList(cs, new BihinList { Bihin_name = "b", Path = @"追加備品\b.fig", Group_id = 1 }));

            var list = DBAccess.SelectBihinList(cs).Where(x => x.Seq > last).ToList();
            // For example, if last is 40 the rows come back as 41 and 42, in that order.
            Assert.Equal(new[] { last + 1, last + 2 }, list.Select(x => x.Seq));

            list[1].Bihin_name = "c";
            // The row is picked by the Seq read back, so only "b" becomes "c" and "a" is
            // untouched.
            Assert.True(DBAccess.UpdateBihinList(cs, list[1]));
            Assert.Equal(new[] { "a", "c" }, DBAccess.SelectBihinList(cs).Where(x => x.Seq > last).Select(x => x.Bihin_name));
        }

        [Fact]
        public void RoomStylesAreCopiedSavedGivenFavoritesAndDeleted()
        {
            var rooms = DBAccess.SelectRoomList(cs).Where(x => x.Seq == 1).ToList();

            // 複製: the new style gets a copy of every room under its own seq.
            var style = new RoomListName { List_seq = 2, List_name = "new", Disp_code = 2, Base_seq = 1 };
            // A new List_seq adds the name and copies the given rooms under seq 2; the reply is
            // the whole name list read again.
            Assert.Contains(DBAccess.UpdateRoomListName(cs, style, rooms), x => x.List_seq == 2);
            Assert.Equal(rooms.Count, DBAccess.SelectRoomList(cs).Count(x => x.Seq == 2));

            // 保存: the style's rooms are replaced by the given ones.
            var kept = rooms.Take(2).ToList();
            kept[0].Room_disp_name = "renamed";
            // Two rooms are saved under seq 2; the reply keeps their order, and style 1's count
            // below shows only style 2 is written.
            var saved = DBAccess.UpdateRoomLists(cs, kept, 2);
            Assert.Equal(new[] { "renamed", kept[1].Room_disp_name }, saved.Select(x => x.Room_disp_name));
            Assert.Equal(rooms.Count, DBAccess.SelectRoomList(cs).Count(x => x.Seq == 1));

            // お気に入り: only the given rooms keep a favorite order; the others are cleared.
            kept[0].Favorite = 1;
            DBAccess.UpdateRoomListsFavorite(cs, kept.Take(1).ToList(), 2);
            kept[0].Favorite = 0;
            kept[1].Favorite = 1;
            // The reply covers both rooms of style 2: kept[0], cleared by this call, with 0 and
            // kept[1] with 1.
            var favorites = DBAccess.UpdateRoomListsFavorite(cs, kept.Skip(1).ToList(), 2);
            Assert.Equal(new[] { 0, 1 }, favorites.Select(x => x.Favorite));

            // 削除: the name and its rooms go, the other style stays.
            Assert.DoesNotContain(DBAccess.DeleteRoomListName(cs, style), x => x.List_seq == 2);
            // The delete takes the rooms of seq 2 as well as the name, and the count below shows
            // style 1 keeps every room.
            Assert.DoesNotContain(DBAccess.SelectRoomList(cs), x => x.Seq == 2);
            Assert.Equal(rooms.Count, DBAccess.SelectRoomList(cs).Count(x => x.Seq == 1));
        }
    }
}

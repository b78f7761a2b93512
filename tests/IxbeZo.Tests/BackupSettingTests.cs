using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.Views.Dialog;
using Xunit;

namespace IxbeZo.Tests
{
    /// <summary>
    /// The settings backup: the mappers the export and import dialogs use, writing and reading the
    /// CSV files as the dialogs open them (Shift_JIS, header row, every field quoted), over a user
    /// database created from the shipped defaults. The dialogs themselves need WPF.
    /// </summary>
    [Collection("DataDirectory")]
    public class BackupSettingTests : IDisposable
    {
        private static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift_JIS");
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string cs;

        public BackupSettingTests()
        {
            Directory.CreateDirectory(dataDir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
            cs = DBAccess.GetUserConnectionString();
        }

        public void Dispose()
        {
            Directory.Delete(dataDir, true);
        }

        /// <summary>
        /// BackupSettingExportDialog.Execute_Click: one file per mapper, named by GetName().
        /// </summary>
        private string Export(IMapper mapper)
        {
            var path = Path.Combine(dataDir, mapper.GetName() + ".csv");
            using (var sw = new StreamWriter(path, false, ShiftJis))
            using (var csv = new CsvWriter(sw))
            {
                csv.Configuration.HasHeaderRecord = true;
                csv.Configuration.QuoteAllFields = true;
                csv.Configuration.RegisterClassMap(mapper.GetMap());
                mapper.Export(csv);
            }
            return path;
        }

        /// <summary>
        /// BackupSettingImportDialog.Execute_Click: the chosen file read with the mapper its name selects.
        /// </summary>
        private ImportResultType Import(IMapper mapper, string path, bool isOverwrite)
        {
            using (var sr = new StreamReader(path, ShiftJis))
            using (var csv = new CsvReader(sr))
            {
                csv.Configuration.HasHeaderRecord = true;
                csv.Configuration.RegisterClassMap(mapper.GetMap());
                return mapper.Import(csv, isOverwrite);
            }
        }

        private string WriteCsv(string name, params string[] lines)
        {
            var path = Path.Combine(dataDir, name + ".csv");
            File.WriteAllLines(path, lines, ShiftJis);
            return path;
        }

        /// <summary>
        /// Group 1 exists in the shipped data, group 9 does not.
        /// </summary>
        private string RoomGroupCsv()
        {
            return WriteCsv(RoomGroupListMapper.NAME,
                "\"Group_id\",\"Group_name\",\"Disp_code\"",
                "\"1\",\"取込\",\"1\"",
                "\"9\",\"追加\",\"9\"");
        }

        [Fact]
        public void ExportedTablesImportBackOverChangedSettings()
        {
            var rooms = DBAccess.SelectRoomList(cs);
            var settingCsv = Export(new SettingMapper());
            var roomCsv = Export(new RoomListMapper());
            var lines = File.ReadAllLines(roomCsv, ShiftJis);
            Assert.Equal(rooms.Count + 1, lines.Length);
            Assert.Contains("\"洋室\"", lines[1]);

            var setting = DBAccess.SelectSetting(cs);
            setting.Room_pitch = 300;
            DBAccess.UpdateSetting(cs, setting);
            DBAccess.UpdateRoomLists(cs, rooms.Where(x => x.Seq == 1).Take(1).ToList(), 1);

            Assert.Equal(ImportResultType.Success, Import(new SettingMapper(), settingCsv, true));
            Assert.Equal(ImportResultType.Success, Import(new RoomListMapper(), roomCsv, true));

            Assert.Equal(200, DBAccess.SelectSetting(cs).Room_pitch);
            Assert.Equal(200, SettingsStorage.Instance.UserSetting.Room_pitch);
            // ARGB colours above int.MaxValue and Japanese names come back as they were.
            Assert.Equal(rooms.Select(x => (x.Seq, x.Sub_seq, x.Room_name, x.Color, x.Floor_color)),
                DBAccess.SelectRoomList(cs).Select(x => (x.Seq, x.Sub_seq, x.Room_name, x.Color, x.Floor_color)));
        }

        [Fact]
        public void WithoutOverwriteRowsWithAnExistingKeyAreKeptAndNewRowsAreAdded()
        {
            var path = RoomGroupCsv();

            Assert.Equal(ImportResultType.Success, Import(new RoomGroupListMapper(), path, false));

            var groups = DBAccess.SelectRoomGroupList(cs);
            Assert.Equal("居室", groups.Single(x => x.Group_id == 1).Group_name);
            Assert.Equal("水まわり", groups.Single(x => x.Group_id == 2).Group_name);
            Assert.Equal("追加", groups.Single(x => x.Group_id == 9).Group_name);
        }

        [Fact]
        public void AHeaderOnlyFileIsNoDataAndAFailedWriteIsAnErrorThatChangesNothing()
        {
            var empty = WriteCsv(TateguGroupListMapper.NAME, "\"Group_id\",\"Group_name\"");
            Assert.Equal(ImportResultType.NoData, Import(new TateguGroupListMapper(), empty, true));

            // A row the database refuses fails the write part way: the rows before it are rolled back.
            var path = RoomGroupCsv();
            using (var db = new SQLiteConnection(cs))
            using (var cmd = new SQLiteCommand("DROP TABLE room_group_list; CREATE TABLE room_group_list(group_id INTEGER PRIMARY KEY CHECK(group_id < 9), group_name TEXT, disp_code INTEGER)", db))
            {
                db.Open();
                cmd.ExecuteNonQuery();
            }
            Assert.Equal(ImportResultType.Error, Import(new RoomGroupListMapper(), path, true));
            Assert.Empty(DBAccess.SelectRoomGroupList(cs));
        }
    }
}

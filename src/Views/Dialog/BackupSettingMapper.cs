/*
 * Gives each user-database settings table a CSV mapper: TableMap maps columns straight from the
 * table class's members, and TableMapper ties that map to a table type for export and import.
 * Export writes every row the database returns; Import reads all CSV records, hands them to the
 * database in one call and, only on success, reloads the settings cache so the rest of the program
 * reads the new values. Each concrete mapper just fixes the table type and a name equal to that
 * type's class name.
 */
using CsvHelper;
using CsvHelper.Configuration;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using System.Collections.Generic;
using System.Linq;
using CsvClassMap = CsvHelper.Configuration.ClassMap;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// 設定テーブルのCSVマッピング. 列はテーブルクラスのプロパティ名.
    /// </summary>
    public class TableMap<T> : ClassMap<T>
    {
        public TableMap()
        {
            // AutoMap maps T's members by their names, so adding a property to the table class
            // adds a column.
            AutoMap();
        }
    }

    /// <summary>
    /// ユーザーデータベースの設定テーブル1つをCSVに出力・CSVから取り込むマッパー
    /// </summary>
    public abstract class TableMapper<T> : IMapper where T : class
    {
        public abstract string GetName();

        public CsvClassMap GetMap()
        {
            return new TableMap<T>();
        }

        public object GetTarget()
        {
            // Returns the Type object itself, not an instance of the table.
            return typeof(T);
        }

        /// <summary>
        /// CSVの行をユーザーデータベースに取り込む. 同じキーの行は isOverwrite の時だけ置き換える.
        /// </summary>
        public ImportResultType Import(CsvReader csv, bool isOverwrite)
        {
            // ToList reads the whole CSV before any database call, so a read that throws stops the
            // import before anything is written.
            List<T> rows = csv.GetRecords<T>().ToList();
            if (rows.Count == 0)
            {
                // An empty file returns NoData without touching the database or reloading
                // settings.
                return ImportResultType.NoData;
            }
            if (!DBAccess.ImportRows(DBAccess.GetUserConnectionString(), rows, isOverwrite))
            {
                // On failure the cache is not reloaded, so settings in memory stay as they were
                // before.
                return ImportResultType.Error;
            }
            // 取り込んだ内容で設定を読み直す
            SettingsStorage.Instance.Load();
            return ImportResultType.Success;
        }

        /// <summary>
        /// ユーザーデータベースの全行をCSVに出力する
        /// </summary>
        public void Export(CsvWriter csv)
        {
            // Every row Select returns is written; nothing is filtered here.
            csv.WriteRecords(DBAccess.Select<T>(DBAccess.GetUserConnectionString()));
        }
    }

    /// <summary>
    /// 基本設定
    /// </summary>
    public class SettingMapper : TableMapper<Setting>
    {
        /// <summary>
        /// NAME is a const equal to the table class name, readable without creating a mapper; every
        /// subclass below repeats this pattern.
        /// </summary>
        public const string NAME = "Setting";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 画像設定
    /// </summary>
    public class SettingImageMapper : TableMapper<SettingImage>
    {
        public const string NAME = "SettingImage";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 階設定
    /// </summary>
    public class FloorListMapper : TableMapper<FloorList>
    {
        public const string NAME = "FloorList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 部屋スタイル名
    /// </summary>
    public class RoomListNameMapper : TableMapper<RoomListName>
    {
        public const string NAME = "RoomListName";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 部屋グループ
    /// </summary>
    public class RoomGroupListMapper : TableMapper<RoomGroupList>
    {
        public const string NAME = "RoomGroupList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 部屋
    /// </summary>
    public class RoomListMapper : TableMapper<RoomList>
    {
        public const string NAME = "RoomList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 建具グループ
    /// </summary>
    public class TateguGroupListMapper : TableMapper<TateguGroupList>
    {
        public const string NAME = "TateguGroupList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 建具
    /// </summary>
    public class TateguListMapper : TableMapper<TateguList>
    {
        public const string NAME = "TateguList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 備品グループ
    /// </summary>
    public class BihinGroupListMapper : TableMapper<BihinGroupList>
    {
        public const string NAME = "BihinGroupList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// 備品
    /// </summary>
    public class BihinListMapper : TableMapper<BihinList>
    {
        public const string NAME = "BihinList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// カラーパターン一覧
    /// </summary>
    public class ColorPatternListMapper : TableMapper<ColorPatternList>
    {
        public const string NAME = "ColorPatternList";
        public override string GetName() { return NAME; }
    }

    /// <summary>
    /// カラーパターン
    /// </summary>
    public class ColorPatternMapper : TableMapper<ColorPattern>
    {
        public const string NAME = "ColorPattern";
        public override string GetName() { return NAME; }
    }
}

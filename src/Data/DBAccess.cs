/*
 * Keeps two SQLite databases in the data folder, a default one and a user one, and reads and
 * writes their tables. A connection-string getter creates a missing database from the embedded SQL
 * script and writes the embedded data files. The user database is first made as a file copy of the
 * default database. Reads go through LINQ to SQL mapped types. Writes build INSERT and UPDATE
 * statements from the [Column] properties and run inside one transaction per call, returning false
 * or null on failure.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using IxbeZo.Constants;
using IxbeZo.Utils;

namespace IxbeZo.Data
{
    /// <summary>
    /// 設定データベース（既定・ユーザー）の読み書き
    /// </summary>
    public static class DBAccess
    {
        /// <summary>
        /// 既定データベースのファイル名
        /// </summary>
        private const string DEFAULT_DB_FILE = "default.db";

        /// <summary>
        /// ユーザーデータベースのファイル名
        /// </summary>
        private const string USER_DB_FILE = "user.db";

        /// <summary>
        /// データベースが無い時に実行する、テーブル作成と初期データのスクリプト（埋め込みリソース）
        /// </summary>
        private const string CREATE_SCRIPT = "IxbeZo.Data.IxbeZoDB.sql";

        /// <summary>
        /// データベースを作る時にデータフォルダに書き出すファイル（備品・柱の図形とテクスチャー）の埋め込みリソース名の前置き.
        /// 続きはデータフォルダからの相対パス
        /// </summary>
        private const string DATA_FILES = "IxbeZo.Data.Files";

        #region 接続文字列
        /// <summary>
        /// 既定データベースの接続文字列
        /// </summary>
        public static string GetDefaultConnectionString()
        {
            return GetConnectionString(DEFAULT_DB_FILE);
        }

        /// <summary>
        /// ユーザーデータベースの接続文字列
        /// </summary>
        public static string GetUserConnectionString()
        {
            // ユーザーデータベースが無ければ、取り込み済みの備品ごと既定データベースを写して作る
            var dataDirectory = CommonUtils.GetDataDirectoryPath();
            // The file is checked directly in the data folder, so an existing user database is
            // never overwritten or rebuilt here.
            if (!File.Exists(Path.Combine(dataDirectory, USER_DB_FILE)))
            {
                // The return value is discarded; the call is made so that a missing default
                // database is created, with its data files, before it is copied.
                GetDefaultConnectionString();
                // When the user database is first created it starts with whatever the default
                // database holds at that moment, not just the script's initial data.
                File.Copy(Path.Combine(dataDirectory, DEFAULT_DB_FILE), Path.Combine(dataDirectory, USER_DB_FILE));
            }
            return GetConnectionString(USER_DB_FILE);
        }

        /// <summary>
        /// データフォルダのデータベースの接続文字列. ファイルが無ければ初期データで作成する.
        /// </summary>
        private static string GetConnectionString(string fileName)
        {
            // The connection string uses the |DataDirectory| token, while the existence check
            // below uses the path from CommonUtils.
            var connectionString = "Data Source=|DataDirectory|" + Path.DirectorySeparatorChar + fileName;
            // The script and data files run only when the file is missing. Opening the connection
            // below creates the empty database file.
            if (!File.Exists(Path.Combine(CommonUtils.GetDataDirectoryPath(), fileName)))
            {
                // The whole script is read into one command text, so every CREATE and INSERT
                // statement in it runs through a single ExecuteNonQuery.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(CREATE_SCRIPT))
                using (var reader = new StreamReader(stream))
                using (var db = new SQLiteConnection(connectionString))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = reader.ReadToEnd();
                        cmd.ExecuteNonQuery();
                    }
                    db.Close();
                }
                // Data files are written only together with a newly created database. The user
                // database made by copying does not trigger this a second time.
                WriteDataFiles();
            }
            return connectionString;
        }

        /// <summary>
        /// 初期データの備品が指す図形ファイル、柱の図形、テクスチャーを書き出し、追加備品フォルダを作る
        /// </summary>
        private static void WriteDataFiles()
        {
            var dataDirectory = CommonUtils.GetDataDirectoryPath();
            var assembly = Assembly.GetExecutingAssembly();
            // Every resource whose name starts with the prefix is written, so adding an embedded
            // file under that prefix is enough to have it written out.
            foreach (var name in assembly.GetManifestResourceNames().Where(x => x.StartsWith(DATA_FILES)))
            {
                // The prefix plus one separator character is cut off, and the rest is split on
                // both slash kinds. For example, prefix + "/bihin/chair.obj" becomes
                // "bihin/chair.obj", which becomes dataDirectory, "bihin", "chair.obj".
                var path = Path.Combine(new[] { dataDirectory }.Concat(name.Substring(DATA_FILES.Length + 1).Split('\\', '/')).ToArray());
                // Subfolders are created as needed, and CreateDirectory does nothing if they
                // already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var file = File.Create(path))
                {
                    // File.Create truncates any existing file, so a rebuilt database also restores
                    // its data files.
                    stream.CopyTo(file);
                }
            }
            // The additional items folder is created even when no resources match the prefix.
            Directory.CreateDirectory(Path.Combine(dataDirectory, CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN));
        }
        #endregion

        #region 設定
        /// <summary>
        /// 有効な設定（available = 1）を取得
        /// </summary>
        public static Setting SelectSetting(string connectionString)
        {
            using (var con = new SQLiteConnection(connectionString))
            using (var dc = new DataContext(con))
            {
                // Returns null when no row has Available == 1. If several do, the first row
                // returned by the query is used.
                return (from x in dc.GetTable<Setting>()
                        where x.Available == 1
                        select x).ToList().FirstOrDefault();
            }
        }

        /// <summary>
        /// 設定を更新し、更新後の設定を返す. 失敗時はnull.
        /// </summary>
        public static Setting UpdateSetting(string connectionString, Setting setting)
        {
            try
            {
                using (var db = new SQLiteConnection(connectionString))
                {
                    db.Open();
                    // Matches the row by the "id" column and writes every other [Column] property.
                    // This runs without the transaction wrapper that Execute uses.
                    Update(db, setting, "id");
                }
                // Re-reads the row with Available == 1, so the result is the available setting,
                // which may differ from the row just written.
                return SelectSetting(connectionString);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
        #endregion

        #region 部屋
        public static List<RoomList> SelectRoomList(string connectionString)
        {
            return Select<RoomList>(connectionString);
        }

        public static List<RoomListName> SelectRoomListName(string connectionString)
        {
            return Select<RoomListName>(connectionString);
        }

        public static List<RoomGroupList> SelectRoomGroupList(string connectionString)
        {
            return Select<RoomGroupList>(connectionString);
        }

        /// <summary>
        /// 部屋スタイル listSeq の部屋を roomLists で置き換える. 失敗時はnull.
        /// </summary>
        public static List<RoomList> UpdateRoomLists(string connectionString, List<RoomList> roomLists, int listSeq)
        {
            // The delete and the inserts share one transaction, so a failed insert keeps the old
            // rooms of that style.
            var ok = Execute(connectionString, db =>
            {
                DeleteRooms(db, listSeq);
                InsertRooms(db, roomLists, listSeq);
            });
            // Re-reads every room and filters in memory to the given style.
            return ok ? SelectRoomList(connectionString).Where(x => x.Seq == listSeq).ToList() : null;
        }

        /// <summary>
        /// 部屋スタイル名を追加し、roomLists をそのスタイルの部屋として複製する. 失敗時はnull.
        /// </summary>
        public static List<RoomListName> UpdateRoomListName(string connectionString, RoomListName roomListName, List<RoomList> roomLists)
        {
            var ok = Execute(connectionString, db =>
            {
                // The name row is inserted first, then the rooms are copied with their Seq changed
                // to the new style's List_seq.
                Insert(db, roomListName);
                InsertRooms(db, roomLists, roomListName.List_seq);
            });
            return ok ? SelectRoomListName(connectionString) : null;
        }

        /// <summary>
        /// 部屋スタイル名とその部屋を削除する. 失敗時はnull.
        /// </summary>
        public static List<RoomListName> DeleteRoomListName(string connectionString, RoomListName roomListName)
        {
            var ok = Execute(connectionString, db =>
            {
                // Rooms of the style are removed before the style name row, and both steps are in
                // one transaction.
                DeleteRooms(db, roomListName.List_seq);
                using (var cmd = new SQLiteCommand("DELETE FROM room_list_name WHERE list_seq = @list_seq", db))
                {
                    cmd.Parameters.AddWithValue("@list_seq", roomListName.List_seq);
                    cmd.ExecuteNonQuery();
                }
            });
            return ok ? SelectRoomListName(connectionString) : null;
        }

        /// <summary>
        /// 部屋スタイル roomListSeq のお気に入りを roomLists の順番だけにする. 失敗時はnull.
        /// </summary>
        public static List<RoomList> UpdateRoomListsFavorite(string connectionString, List<RoomList> roomLists, int roomListSeq)
        {
            var ok = Execute(connectionString, db =>
            {
                // First clears favorite on every room of the style. The loop then writes each
                // passed room's Favorite value by sub_seq, so rooms that are not passed end with
                // 0.
                using (var cmd = new SQLiteCommand("UPDATE room_list SET favorite = 0 WHERE seq = @seq", db))
                {
                    cmd.Parameters.AddWithValue("@seq", roomListSeq);
                    cmd.ExecuteNonQuery();
                }
                foreach (var room in roomLists)
                {
                    using (var cmd = new SQLiteCommand("UPDATE room_list SET favorite = @favorite WHERE seq = @seq AND sub_seq = @sub_seq", db))
                    {
                        cmd.Parameters.AddWithValue("@favorite", room.Favorite);
                        cmd.Parameters.AddWithValue("@seq", roomListSeq);
                        cmd.Parameters.AddWithValue("@sub_seq", room.Sub_seq);
                        cmd.ExecuteNonQuery();
                    }
                }
            });
            return ok ? SelectRoomList(connectionString).Where(x => x.Seq == roomListSeq).ToList() : null;
        }

        /// <summary>
        /// 部屋を追加する
        /// </summary>
        public static bool InsertRoomList(string connectionString, RoomList roomList)
        {
            return Execute(connectionString, db => Insert(db, roomList));
        }

        private static void DeleteRooms(SQLiteConnection db, int listSeq)
        {
            using (var cmd = new SQLiteCommand("DELETE FROM room_list WHERE seq = @seq", db))
            {
                cmd.Parameters.AddWithValue("@seq", listSeq);
                cmd.ExecuteNonQuery();
            }
        }

        private static void InsertRooms(SQLiteConnection db, List<RoomList> roomLists, int listSeq)
        {
            foreach (var room in roomLists)
            {
                // This overwrites Seq on the caller's objects, so after the call the passed list
                // belongs to listSeq.
                room.Seq = listSeq;
                Insert(db, room);
            }
        }
        #endregion

        #region 備品
        /// <summary>
        /// 備品グループ一覧. 1件も無い時はnull.
        /// </summary>
        public static List<BihinGroupList> SelectBihinGroupList(string connectionString)
        {
            var list = Select<BihinGroupList>(connectionString);
            // An empty table yields null rather than an empty list, so callers must check for
            // null.
            return list.Count == 0 ? null : list;
        }

        /// <summary>
        /// 備品一覧. 1件も無い時はnull.
        /// </summary>
        public static List<BihinList> SelectBihinList(string connectionString)
        {
            var list = Select<BihinList>(connectionString);
            return list.Count == 0 ? null : list;
        }

        /// <summary>
        /// 備品を追加する. seq はデータベースが採番する.
        /// </summary>
        public static bool InsertBihinList(string connectionString, BihinList bihinList)
        {
            // The "seq" column is left out of the INSERT. The value the database assigns is not
            // written back to bihinList.Seq.
            return Execute(connectionString, db => Insert(db, bihinList, "seq"));
        }

        public static bool UpdateBihinList(string connectionString, BihinList bihinList)
        {
            // Matches the row by seq and rewrites all other mapped columns.
            return Execute(connectionString, db => Update(db, bihinList, "seq"));
        }

        /// <summary>
        /// 備品を削除する.
        /// </summary>
        public static bool DeleteBihinList(string connectionString, BihinList bihinList)
        {
            return Execute(connectionString, db =>
            {
                using (var cmd = new SQLiteCommand("DELETE FROM bihin_list WHERE seq = @seq", db))
                {
                    cmd.Parameters.AddWithValue("@seq", bihinList.Seq);
                    cmd.ExecuteNonQuery();
                }
            });
        }
        #endregion

        #region 取り込み
        /// <summary>
        /// 行を取り込む. 主キーが同じ行は isOverwrite の時は置き換え、そうでなければ残す. 失敗時はロールバックしてfalse.
        /// </summary>
        public static bool ImportRows<T>(string connectionString, List<T> rows, bool isOverwrite) where T : class
        {
            // All rows share one transaction. With skipColumn null, every mapped column, primary
            // key included, is inserted as "INSERT OR REPLACE" or "INSERT OR IGNORE". An empty
            // list commits nothing and returns true.
            return Execute(connectionString, db => rows.ForEach(x => Insert(db, x, null, isOverwrite ? "REPLACE" : "IGNORE")));
        }
        #endregion

        #region 共通
        /// <summary>
        /// テーブルの全行を取得
        /// </summary>
        internal static List<T> Select<T>(string connectionString) where T : class
        {
            using (var con = new SQLiteConnection(connectionString))
            using (var dc = new DataContext(con))
            {
                // ToList forces the query while the DataContext and connection are still open. A
                // lazy result would fail once they are disposed.
                return dc.GetTable<T>().ToList();
            }
        }

        /// <summary>
        /// 1トランザクションで書き込む. 失敗時はロールバックしてfalse.
        /// </summary>
        private static bool Execute(string connectionString, Action<SQLiteConnection> action)
        {
            try
            {
                using (var db = new SQLiteConnection(connectionString))
                {
                    db.Open();
                    // If the action throws, Commit is skipped. Disposing the open transaction
                    // rolls it back before the catch below runs.
                    using (var tran = db.BeginTransaction())
                    {
                        action(db);
                        tran.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// [Column] の付いたプロパティの列名と値. uint（ARGBの色）はlongで渡す（SQLiteはintで負数にする）.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> Columns(object entity)
        {
            // Only properties with [Column] take part, and the column name comes from the
            // attribute, not from the property name. For example, the uint 0xFF000000 is passed as
            // the long 4278190080 rather than a negative int.
            return from p in entity.GetType().GetProperties()
                   let c = p.GetCustomAttribute<ColumnAttribute>()
                   where c != null
                   let v = p.GetValue(entity)
                   select new KeyValuePair<string, object>(c.Name, v is uint u ? (long)u : v);
        }

        private static string TableName(object entity)
        {
            // The table name is the Name of the entity type's [Table] attribute.
            return entity.GetType().GetCustomAttribute<TableAttribute>().Name;
        }

        /// <summary>
        /// 行を追加する. skipColumn の列はデータベースに任せる. conflict は主キーが同じ行がある時の扱い（REPLACE, IGNORE）.
        /// </summary>
        private static void Insert(SQLiteConnection db, object entity, string skipColumn = null, string conflict = null)
        {
            var columns = Columns(entity).Where(x => x.Key != skipColumn).ToList();
            // For columns a and b with conflict "IGNORE", this builds "INSERT OR IGNORE INTO t(a,
            // b) VALUES (@a, @b)". Names come from the attributes, and values are bound as
            // parameters.
            var sql = "INSERT " + (conflict == null ? "" : "OR " + conflict + " ") + "INTO " + TableName(entity) + "(" + string.Join(", ", columns.Select(x => x.Key))
                + ") VALUES (" + string.Join(", ", columns.Select(x => "@" + x.Key)) + ")";
            using (var cmd = new SQLiteCommand(sql, db))
            {
                columns.ForEach(x => cmd.Parameters.AddWithValue("@" + x.Key, x.Value));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// keyColumn が一致する行の全列を更新する.
        /// </summary>
        private static void Update(SQLiteConnection db, object entity, string keyColumn)
        {
            var columns = Columns(entity).ToList();
            var sql = "UPDATE " + TableName(entity) + " SET "
                + string.Join(", ", columns.Where(x => x.Key != keyColumn).Select(x => x.Key + " = @" + x.Key))
                + " WHERE " + keyColumn + " = @" + keyColumn;
            using (var cmd = new SQLiteCommand(sql, db))
            {
                columns.ForEach(x => cmd.Parameters.AddWithValue("@" + x.Key, x.Value));
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
    }
}

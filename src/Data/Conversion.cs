/*
 * Creates the SQLite equipment tables and, on first use, fills them from the folders under the
 * data directory's 備品 folder. Each subfolder becomes a group and each .esp file in it becomes an
 * item. The steps run in a fixed order: create the tables, check for existing rows, scan the
 * folders, then insert the groups before the items. Missing folders show a message box, any
 * exception is written to the console, and both cases return false.
 */
using System;
using System.Windows;
using IxbeZo.Utils;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Data.SQLite;
using System.Text;

namespace IxbeZo.Data
{
    public class Conversion
    {
        #region 備品DB変換
        /// <summary>
        /// 備品DB変換
        /// </summary>
        public static bool BihinDataConversion()
        {
            var result = true;
            try
            {
                // The tables must exist before the existence check below can query them.
                result = CreateBihinTable();
                if (!result)
                {
                    MessageBox.Show("備品情報の作成に失敗しました。");
                    return false;
                }

                var bihinGroupList = DBAccess.SelectBihinGroupList(DBAccess.GetDefaultConnectionString());
                var bihinList = DBAccess.SelectBihinList(DBAccess.GetDefaultConnectionString());
                // The seeding runs only when both selects return null; if either returns a list,
                // the method returns true without scanning or inserting.
                if (bihinGroupList != null || bihinList != null)
                {
                    return result;
                }

                //備品ディレクトリのサブディレクトリを取得
                var bihinDirectory = Path.Combine(CommonUtils.GetDataDirectoryPath(), "備品");
                if (!Directory.Exists(bihinDirectory))
                {
                    MessageBox.Show("備品フォルダがありません。");
                    // Assigns false and returns it in one step.
                    return result = false;
                }
                var dirs = Directory.GetDirectories(bihinDirectory);
                if (dirs.Length == 0)
                {
                    MessageBox.Show("備品ファイルがありません。");
                    return result = false;
                }
                // Sorting fixes the numbering, so the first folder in sorted order always gets
                // Group_id 1, the next gets 2, and so on.
                Array.Sort(dirs, (a, b) => a.CompareTo(b));
                var groupList = new List<BihinGroupList>();
                var bihinItemList = new List<BihinList>();

                var seq = 1;
                for (var i = 0; i < dirs.Length; i++)
                {
                    var dir = dirs[i];
                    // Group_id is set explicitly, even though the column autoincrements, so that
                    // items can refer to it before anything is inserted. Stripping the
                    // "<data>\備品\" prefix leaves only the folder name: C:\d\備品\扉 becomes 扉.
                    var groupItem = new BihinGroupList()
                    {
                        Group_id = i + 1,
                        Group_name = dir.Replace(CommonUtils.GetDataDirectoryPath() + System.IO.Path.DirectorySeparatorChar + "備品" + System.IO.Path.DirectorySeparatorChar, ""),
                        Disp_code = i + 1
                    };
                    groupList.Add(groupItem);
                    //ディレクトリ内のファイルを取得
                    var files = Directory.GetFiles(dir);
                    Array.Sort(files, (a, b) => a.CompareTo(b));
                    // The display index restarts at 1 for each group, while seq keeps counting
                    // across groups.
                    var dispCdIdx = 1;
                    foreach (var filePath in files)
                    {
                        // This is a substring test for lowercase or uppercase .esp only, so a
                        // mixed-case extension such as .Esp is skipped.
                        if(filePath.Contains(".esp") || filePath.Contains(".ESP"))
                        {
                            var tmpFilePath = filePath.Replace(CommonUtils.GetDataDirectoryPath() + System.IO.Path.DirectorySeparatorChar, "");
                            // Traced example: C:\d\備品\扉\A1.esp first becomes 備品\扉\A1.esp, and this
                            // line then strips it to the name A1.
                            var name = tmpFilePath.Replace("備品" + System.IO.Path.DirectorySeparatorChar + groupItem.Group_name + System.IO.Path.DirectorySeparatorChar, "").Replace(".esp", "").Replace(".ESP", "");
                            var item = new BihinList() { Seq = seq++, Bihin_name = name, Path = tmpFilePath, Group_id = groupItem.Group_id, Favorite = 0, Disp_code = dispCdIdx };
                            if (groupItem.Group_name == "汎用・その他")
                            {
                                if (item.Bihin_name.StartsWith("G"))
                                {
                                    item.Visibility = 1;
                                }
                                else
                                {
                                    item.Visibility = 0;
                                }
                            }
                            else
                            {
                                item.Visibility = 1;
                            }
                            bihinItemList.Add(item);
                            dispCdIdx++;
                        }
                        
                    }
                }

                // Both DataContexts share one connection, and the groups are submitted in their
                // own SubmitChanges call before the items.
                using (var connection = new SQLiteConnection(DBAccess.GetDefaultConnectionString()))
                {
                    using (var dataContext = new DataContext(connection))
                    {
                        dataContext.GetTable<BihinGroupList>().InsertAllOnSubmit(groupList);
                        dataContext.SubmitChanges();
                    }

                    using (var dataContext = new DataContext(connection))
                    {
                        dataContext.GetTable<BihinList>().InsertAllOnSubmit(bihinItemList);
                        dataContext.SubmitChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any IO or database error; unlike the earlier checks, it shows no message
                // box and only returns false.
                Console.WriteLine(ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Because of IF NOT EXISTS, the statements can run on every start: a table that already
        /// exists is left unchanged, whatever its columns are.
        /// </summary>
        public static bool CreateBihinTable()
        {
            var result = true;
            try
            {
                using (var db = new SQLiteConnection(DBAccess.GetDefaultConnectionString()))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        //備品グループテーブル作成
                        var sbQuery = new StringBuilder();
                        sbQuery.Append("CREATE TABLE IF NOT EXISTS bihin_group_list(");
                        sbQuery.Append("group_id INTEGER PRIMARY KEY AUTOINCREMENT,");
                        sbQuery.Append("group_name TEXT,");
                        // In an INTEGER column, SQLite stores the text default '0' as the integer
                        // 0.
                        sbQuery.Append("disp_code INTEGER DEFAULT '0')");
                        cmd.CommandText = sbQuery.ToString();
                        cmd.ExecuteNonQuery();

                        //備品テーブル作成
                        sbQuery = new StringBuilder();
                        sbQuery.Append("CREATE TABLE IF NOT EXISTS bihin_list(");
                        sbQuery.Append("seq INTEGER PRIMARY KEY AUTOINCREMENT,");
                        sbQuery.Append("bihin_name TEXT,");
                        sbQuery.Append("path TEXT,");
                        sbQuery.Append("group_id INTEGER DEFAULT '0',");
                        sbQuery.Append("favorite INTEGER DEFAULT '0',");
                        sbQuery.Append("disp_code INTEGER DEFAULT '0',");
                        sbQuery.Append("visibility INTEGER DEFAULT '0')");

                        cmd.CommandText = sbQuery.ToString();
                        cmd.ExecuteNonQuery();
                    }
                    db.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                result = false;
            }
            return result;
        }
        #endregion
    }
}

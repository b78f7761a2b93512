/*
 * Drives a dialog that restores saved settings from CSV files and copies .esp/.fig files into the
 * additional data folder. Select_Click stores the chosen paths, and SetMapperList sorts them: each
 * CSV is matched to a mapper by file name, each .esp/.fig path is queued for copying, and one
 * message per file is posted to the view model. Execute_Click then runs four steps in order:
 * export every matched mapper's current data to a timestamped backup folder, import each CSV,
 * optionally empty the additional folder, and copy the queued files. The view model holds the
 * message list and the overwrite, replace and executable flags that both sides read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Win32;
using IxbeZo.ViewModels;
using IxbeZo.Constants;
using IxbeZo.Utils;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// バックアップ設定インポートダイアログ
    /// </summary>
    public partial class BackupSettingImportDialog : Window
    {
        /// <summary>
        /// Paths from the last confirmed file dialog. They are kept so that SetMapperList can
        /// rebuild the lists when an option changes without asking again.
        /// </summary>
        private string[] selectFiles;

        /// <summary>
        /// One entry per recognized CSV. Its count decides whether Execute is enabled and whether
        /// Execute_Click does anything.
        /// </summary>
        private List<ImportModel> ImportList { get; set; }
        /// <summary>
        /// Selected .esp/.fig paths waiting to be copied. Execute_Click does not clear this list;
        /// the next SetMapperList call does.
        /// </summary>
        private List<string> ImportBihinDataPath { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackupSettingImportDialog()
        {
            InitializeComponent();
            // These lists are assigned only after InitializeComponent, so a Checked event raised
            // while the XAML loads sees ImportList as null; RadioButton_Checked tests for that.
            ImportList = new List<ImportModel>();
            ImportBihinDataPath = new List<string>();
        }

        /// <summary>
        /// 読込完了
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Assumes the owner is a MainWindow; a different owner makes the cast yield null and
            // this line throws. The saved Left/Top and the import button are passed in to get the
            // start point.
            Point point = CommonUtils.GetWindowPoint((Owner as MainWindow).BackupSetting.ButtonSettingImport, new Point(Properties.Settings.Default.Window_BackupSettingImportDialog_Left, Properties.Settings.Default.Window_BackupSettingImportDialog_Top));
            this.Left = point.X;
            // The window is placed 40 units below the computed point.
            this.Top = point.Y + 40;
        }

        /// <summary>
        /// ウィンドウの終了
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Position is stored only in the normal state, so a maximized or minimized window's
            // coordinates are never written back.
            if (WindowState == WindowState.Normal)
            {
                Properties.Settings.Default.Window_BackupSettingImportDialog_Left = Left;
                Properties.Settings.Default.Window_BackupSettingImportDialog_Top = Top;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// 選択ボタンクリック
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                FilterIndex = 1,
                Filter = "CSVファイル (*.csv;*.txt;*.fig;*.esp;)|*.csv;*.txt;*.fig;*.esp;",
                Title = "CSVファイルを開く",
                Multiselect = true
            };

            // ShowDialog returns a nullable bool, so Cancel (false) and no result both leave the
            // previous selection and messages untouched.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            ViewModel.MessageList.Clear();
            ImportList.Clear();
            selectFiles = dialog.FileNames;
            //ビューモデル指定用のマッパーを用意する
            SetMapperList();
            // Only CSV matches count. A selection made up only of .esp/.fig files leaves Execute
            // disabled even though those files were listed as ready.
            ViewModel.Executable = ImportList.Count > 0;
        }

        /// <summary>
        /// ビューモデル指定用のマッパーを用意する
        /// </summary>
        public void SetMapperList()
        {
            // With nothing selected, the lists and messages are left as they were rather than
            // cleared.
            if (selectFiles == null || (0 == selectFiles.Length))
            {
                return;
            }

            ImportList.Clear();
            ImportBihinDataPath.Clear();
            ViewModel.MessageList.Clear();

            IMapper Mapper = null;

            // Mapper is assigned on every branch of the chain below, so a value from an earlier
            // file never carries over to the next one.
            foreach (string path in selectFiles)
            {
                // The match ignores case and is anchored at the end, so a file ending in ".FIG" is
                // also treated as a furniture file.
                Regex regex = new Regex(@"(\.esp|\.fig)$", RegexOptions.IgnoreCase);
                if (!regex.IsMatch(path))
                {
                    // Matching uses the name without its extension and compares it with ==, which
                    // is case-sensitive. For example, a .txt file whose base name equals
                    // FloorListMapper.NAME gets a FloorListMapper, while the same name in other
                    // letter case is reported as unrecognized.
                    string fileNameNoExt = Path.GetFileNameWithoutExtension(path);
                    string fileName = Path.GetFileName(path);

                    //ビューモデルに返すマッパーを用意する
                    if (fileNameNoExt == SettingMapper.NAME)
                    {
                        Mapper = new SettingMapper();
                    }
                    else if (fileNameNoExt == SettingImageMapper.NAME)
                    {
                        Mapper = new SettingImageMapper();
                    }
                    else if (fileNameNoExt == FloorListMapper.NAME)
                    {
                        Mapper = new FloorListMapper();
                    }
                    else if (fileNameNoExt == RoomListNameMapper.NAME)
                    {
                        Mapper = new RoomListNameMapper();
                    }
                    else if (fileNameNoExt == RoomGroupListMapper.NAME)
                    {
                        Mapper = new RoomGroupListMapper();
                    }
                    else if (fileNameNoExt == RoomListMapper.NAME)
                    {
                        Mapper = new RoomListMapper();
                    }
                    else if (fileNameNoExt == TateguGroupListMapper.NAME)
                    {
                        Mapper = new TateguGroupListMapper();
                    }
                    else if (fileNameNoExt == TateguListMapper.NAME)
                    {
                        Mapper = new TateguListMapper();
                    }
                    else if (fileNameNoExt == BihinGroupListMapper.NAME)
                    {
                        Mapper = new BihinGroupListMapper();
                    }
                    else if (fileNameNoExt == BihinListMapper.NAME)
                    {
                        Mapper = new BihinListMapper();
                    }
                    else if (fileNameNoExt == ColorPatternListMapper.NAME)
                    {
                        Mapper = new ColorPatternListMapper();
                    }
                    else if (fileNameNoExt == ColorPatternMapper.NAME)
                    {
                        Mapper = new ColorPatternMapper();
                    }
                    else
                    {
                        Mapper = null;
                        ViewModel.MessageList.Add(new ImportListModel { Text = fileName + "：ファイル名が認識されませんでした。", Color = Colors.Red });
                    }

                    // Duplicates are not filtered. Two files with the same base name from
                    // different folders produce two entries with the same mapper type, and both
                    // are imported in selection order.
                    if (Mapper != null)
                    {
                        ImportModel import = new ImportModel { Mapper = Mapper, Path = path };
                        ImportList.Add(import);
                        ViewModel.MessageList.Add(new ImportListModel { Text = fileName + "：実行可能です。", Color = Colors.Black });
                    }
                }
                else
                {
                    string filename = Path.GetFileName(path);
                    // Target path in the additional data folder, used only to check whether a
                    // same-named file already exists.
                    string folder_path = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN, filename);
                    // The blue "will be overwritten" notice appears only when overwrite is on and
                    // the file exists. With overwrite off, an existing file still gets the normal
                    // "ready" message.
                    if (ViewModel.IsOverwrite && File.Exists(folder_path))
                    {
                        ViewModel.MessageList.Add(new ImportListModel { Text = filename + "：同名ファイルがあるため上書きされます。", Color = Colors.Blue });
                    }
                    else
                    {
                        ViewModel.MessageList.Add(new ImportListModel { Text = filename + "：実行可能です。", Color = Colors.Black });
                    } 
                    ImportBihinDataPath.Add(path);
                }
            }
        }

        /// <summary>
        /// 実行ボタンクリック
        /// </summary>
        private void Execute_Click(object sender, RoutedEventArgs e)
        {
            // The whole run depends on at least one CSV. Queued .esp/.fig files are not copied
            // when ImportList is empty.
            if (ImportList.Count == 0)
            {
                return;
            }
            // インポート確認
            if (MessageBox.Show("インポートを実行します。\nよろしいですか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            ViewModel.MessageList.Clear();
            // ファイル出力先を作成
            var path = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.BACKUP_FOLDER, DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
            Directory.CreateDirectory(path);
            //バックアップのCSVファイル
            string ext = ".csv";
            // バックアップ処理
            foreach (ImportModel mapper in ImportList)
            {
                // One Shift_JIS file per mapper, named after GetName(). append is false, so
                // duplicate mappers in the list rewrite the same file and only the last export
                // stays.
                using (StreamWriter sw = new StreamWriter(Path.Combine(path, mapper.Mapper.GetName() + ext), false, Encoding.GetEncoding("Shift_JIS")))
                using (CsvWriter cs = new CsvWriter(sw))
                {
                    cs.Configuration.HasHeaderRecord = true; // ヘッダレコードあり
                    // Every field is quoted on export, and the header row is kept so the backup
                    // has the same layout the import below reads.
                    cs.Configuration.QuoteAllFields = true;
                    cs.Configuration.RegisterClassMap(mapper.Mapper.GetMap()); // マッピングクラスを登録
                    try
                    {
                        mapper.Mapper.Export(cs); // CSVファイルを出力して終了
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        // A failed backup only adds a red message. It does not set the error flag
                        // and does not stop the import of that mapper's data.
                        ViewModel.MessageList.Add(new ImportListModel { Text = mapper.Mapper.GetName() + "：バックアップに失敗しました。(" + ex.Message + ")", Color = Colors.Red });
                    }
                }
            }
            // Set by any import, folder or copy failure. At the end it chooses between the success
            // box and the error box.
            bool erroFlag = false;
            foreach (ImportModel import in ImportList)
            {
                using (StreamReader sr = new StreamReader(import.Path, Encoding.GetEncoding("Shift_JIS")))
                using (CsvReader cs = new CsvReader(sr))
                {
                    cs.Configuration.HasHeaderRecord = true; // ヘッダレコードあり
                    // The same class map serves both export and import. The import reads Shift_JIS
                    // with a header row, matching the backup format.
                    cs.Configuration.RegisterClassMap(import.Mapper.GetMap()); // マッピングクラスを登録
                    try
                    {
                        // IsOverwrite is passed through, and the mapper decides what overwriting
                        // means. A result value not listed in the cases adds no message and leaves
                        // the error flag unchanged.
                        switch ((import.Mapper.Import(cs, ViewModel.IsOverwrite))) // CSVファイルを取り込む
                        {
                            case ImportResultType.Success:
                                ViewModel.MessageList.Add(new ImportListModel { Text = import.Mapper.GetName() + "：インポートが完了しました。", Color = Colors.Black });
                                break;
                            case ImportResultType.NoData:
                                ViewModel.MessageList.Add(new ImportListModel { Text = import.Mapper.GetName() + "：インポートするデータがありませんでした。", Color = Colors.Red });
                                erroFlag = true;
                                break;
                            case ImportResultType.Error:
                                ViewModel.MessageList.Add(new ImportListModel { Text = import.Mapper.GetName() + "：インポート中に更新エラーが発生しました。", Color = Colors.Red });
                                erroFlag = true;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        string work = null;
                        // CsvHelper can add parsing context to the exception's Data under the
                        // "CsvHelper" key. When present, it is appended on a new line after the
                        // exception message.
                        if (ex.Data.Contains("CsvHelper"))
                        {
                            work = "\n" + ex.Data["CsvHelper"].ToString();
                        }
                        ViewModel.MessageList.Add(new ImportListModel { Text = import.Mapper.GetName() + "：インポートに失敗しました。(" + ex.Message + work + ")", Color = Colors.Red });
                        erroFlag = true;
                    }
                }
            }

            //追加備品フォルダ
            string copytoPath = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN);
            // 備品フォルダがない場合は、フォルダを作る
            if (!Directory.Exists(copytoPath))
            {
                try
                {
                    Directory.CreateDirectory(copytoPath);
                }
                catch (Exception ex)
                {
                    MainWindow.logger.Error(ex.Message);
                    MessageBox.Show("追加備品フォルダの作成に失敗しました。");
                    erroFlag = true;
                }
            }

            //追加備品フォルダクリア
            if (ViewModel.IsReplace)
            {
                try
                {
                    //ディレクトリ移動
                    DirectoryInfo dir = new DirectoryInfo(Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN));

                    //フォルダ内のファイル削除
                    foreach (FileInfo file in dir.GetFiles())
                        file.Delete();

                    //フォルダ内のフォルダを削除
                    foreach (DirectoryInfo d in dir.GetDirectories())
                        d.Delete(true);
                }
                catch (Exception ex)
                {
                    MainWindow.logger.Error(ex.Message);
                    MessageBox.Show("コピー先フォルダにおけるファイルの削除に失敗しました。");
                    erroFlag = true;
                }
            }

            //追加備品フォルダへのコピー
            foreach (string file in ImportBihinDataPath)
            {
                string filename = Path.GetFileName(file);
                // 拡張子が不正な時は検知対象外とする
                Regex regex = new Regex(@"(\.esp|\.fig)$", RegexOptions.IgnoreCase);
                if (!regex.IsMatch(file))
                {
                    ViewModel.MessageList.Add(new ImportListModel { Text = filename + "：不明なファイルです。", Color = Colors.Black });
                }
                else
                {
                    try
                    {
                        // The third argument true lets File.Copy replace an existing file of the
                        // same name. This call does not consult IsOverwrite.
                        File.Copy(file, Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN, filename), true);
                        ViewModel.MessageList.Add(new ImportListModel { Text = filename + "：コピーが完了しました。", Color = Colors.Black });
                    }
                    catch (Exception ex)
                    {
                        MainWindow.logger.Error(ex.Message);
                        // Copy failures are shown in black like successes; only the error flag and
                        // the final dialog show that something failed.
                        ViewModel.MessageList.Add(new ImportListModel { Text = filename + "：コピー中にエラーが発生しました。", Color = Colors.Black });
                        erroFlag = true;
                    }
                }
            }

            if (!erroFlag)
            {
                MessageBox.Show("インポートが完了しました。", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("エラーが発生しています。\nメッセージをご確認ください。", "情報", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Clearing the list disables Execute, so a second run requires a new selection.
            ImportList.Clear();
            ViewModel.Executable = ImportList.Count > 0;
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called when an option radio button changes, so the overwrite notices are recomputed for
        /// the current selection. With no CSV matched, the messages are cleared instead, which also
        /// removes any .esp/.fig entries shown.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ImportList != null && ImportList.Count > 0)
            {
                //ビューモデル指定用のマッパーを用意する
                SetMapperList();
                return;
            }
            ViewModel.MessageList.Clear();
        }
    }

    /// <summary>
    /// バックアップ設定インポートダイアログのビューモデル
    /// </summary>
    public class BackupSettingImportDialogViewModel : ViewModelBase
    {
        private ObservableCollection<ImportListModel> messageList;
        private string[] files;
        private bool isOverwrite;
        private bool isReplace;
        private bool executable;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackupSettingImportDialogViewModel()
        {
            // Defaults: Execute is disabled, overwrite is on and replace is off. Files lists every
            // base name that SetMapperList accepts, in the same order as its chain.
            MessageList = new ObservableCollection<ImportListModel>();
            Executable = false;
            IsOverwrite = true;
            IsReplace = false;
            Files = new string[] {
                SettingMapper.NAME
                ,SettingImageMapper.NAME
                , FloorListMapper.NAME
                ,RoomListNameMapper.NAME
                ,RoomGroupListMapper.NAME
                ,RoomListMapper.NAME
                ,TateguGroupListMapper.NAME
                ,TateguListMapper.NAME
                ,BihinGroupListMapper.NAME
                ,BihinListMapper.NAME
                ,ColorPatternListMapper.NAME
                ,ColorPatternMapper.NAME
            };
        }

        /// <summary>
        /// メッセージリスト
        /// </summary>
        public ObservableCollection<ImportListModel> MessageList
        {
            get
            {
                return messageList;
            }
            set
            {
                // Assigning the same collection instance raises no notification. Adding to or
                // clearing the collection notifies through ObservableCollection itself.
                if (messageList == value)
                {
                    return;
                }
                messageList = value;
                RaisePropertyChanged(nameof(MessageList));
            }
        }

        public string[] Files
        {
            get
            {
                return files;
            }
            // Unlike the other setters, this one raises PropertyChanged even when the same array
            // is assigned again.
            set
            {
                files = value;
                RaisePropertyChanged(nameof(Files));
            }
        }

        /// <summary>
        /// 実行可能かどうか
        /// </summary>
        public bool Executable
        {
            get
            {
                return executable;
            }
            set
            {
                // The equality check means only a real change raises PropertyChanged. This is the
                // value that enables or disables Execute.
                if (executable == value)
                {
                    return;
                }
                executable = value;
                RaisePropertyChanged(nameof(Executable));
            }
        }

        /// <summary>
        /// 上書きフラグ
        /// </summary>
        public bool IsOverwrite
        {
            get
            {
                return this.isOverwrite;
            }

            set
            {
                // Read in both SetMapperList and Execute_Click, so the flag in effect at Execute
                // time is the one passed to the mappers.
                if (this.isOverwrite == value)
                {
                    return;
                }

                this.isOverwrite = value;
                RaisePropertyChanged(nameof(IsOverwrite));
            }
        }
        /// <summary>
        /// 置換フラグ
        /// </summary>
        public bool IsReplace
        {
            get
            {
                return this.isReplace;
            }

            set
            {
                // Checked only in Execute_Click. It decides whether the additional folder is
                // emptied before the copy.
                if (this.isReplace == value)
                {
                    return;
                }

                this.isReplace = value;
                RaisePropertyChanged(nameof(IsReplace));
            }
        }
    }

    /// <summary>
    /// インポートクラス
    /// </summary>
    public class ImportModel
    {
        private IMapper mapper;
        private string path;

        public ImportModel()
        {
            mapper = null;
            path = String.Empty;
        }

        public IMapper Mapper
        {
            get
            {
                return mapper;
            }
            set
            {
                mapper = value;
            }
        }
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
    }

    /// <summary>
    /// インポートリストのメッセージ用クラス
    /// </summary>
    public class ImportListModel
    {
        private string text;
        private Color color;

        public ImportListModel()
        {
            Text = String.Empty;
            // Black is the default. The code above uses red for failures and unrecognized files,
            // and blue for files that will be overwritten.
            Color = Colors.Black;
        }

        /// <summary>
        /// テキスト
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// テキストの文字色
        /// </summary>
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
    }
}

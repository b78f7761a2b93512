/*
 * Lets the user pick which backup categories to export, then writes each chosen category to CSV
 * files in a new timestamped folder under a folder the user selects. Two pairs of lists on the
 * view model hold the choices: general settings move from SettingList to OutputList, and equipment
 * items move from SettingListBihin to OutputListBihin. Every handler that changes these lists ends
 * with checkExecutable, which keeps ViewModel.Executable in step. Execute_Click turns each output
 * entry into one or more mappers, writes one CSV per mapper, and can also copy the .esp and .fig
 * equipment files. It reports failures, and the dialog closes either way.
 */
using CsvHelper;
using IxbeZo.Constants;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// BackupSettingExportDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupSettingExportDialog : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackupSettingExportDialog()
        {
            InitializeComponent();
        }

        #region ウィンドウイベント

        /// <summary>
        /// Loadedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The dialog is placed from the owner's settings-export button and the last saved
            // position. The cast assumes Owner is the MainWindow.
            System.Windows.Point point = CommonUtils.GetWindowPoint(((MainWindow)Owner).BackupSetting.ButtonSettingExport,
                    new System.Windows.Point(Properties.Settings.Default.Window_BackupSettingExportDialog_Left,
                        Properties.Settings.Default.Window_BackupSettingExportDialog_Top));
            Left = point.X;
            // Shifts the dialog 40 units below the returned point so it sits under the button
            // rather than over it.
            Top = point.Y + 40;
        }

        /// <summary>
        /// Closingイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The position is saved only in the Normal state, so a minimized or maximized window
            // never overwrites the remembered coordinates.
            if (WindowState == WindowState.Normal)
            {
                Properties.Settings.Default.Window_BackupSettingExportDialog_Left = this.Left;
                Properties.Settings.Default.Window_BackupSettingExportDialog_Top = this.Top;
                Properties.Settings.Default.Save();
            }
        }
        #endregion

        #region ボタンイベント

        #region 一般設定

        /// <summary>
        /// 選択ボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (this.ListBoxSetting.SelectedItems == null)
            {
                return;
            }

            // The selection is copied first. Removing an item from SettingList also removes it
            // from the ListBox's SelectedItems, which would change that collection while it is
            // being enumerated.
            var selectedItems = new List<ExportListModel>();
            foreach (ExportListModel selectedItem in this.ListBoxSetting.SelectedItems)
            {
                selectedItems.Add(selectedItem);
            }

            foreach (var selectedItem in selectedItems)
            {
                ViewModel.OutputList.Add(selectedItem);
                ViewModel.SettingList.Remove(selectedItem);
            }

            // Moved items are appended at the end, so the list is re-sorted by Index to keep the
            // original order. For example, an OutputList of Index 2 plus selected items 3 and 1
            // becomes 1, 2, 3. The property gets a new collection instance.
            ViewModel.OutputList = ViewModel.OutputList.OrderBy(x => x.Index).ToObservableCollection();
            checkExecutable();
        }

        /// <summary>
        /// 全選択ボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllSelect_Click(object sender, RoutedEventArgs e)
        {
            // InitializeGeneral runs first, the same call Clear_Click makes. Every remaining
            // SettingList entry is then moved into OutputList, and SettingList is left empty.
            ViewModel.InitializeGeneral();
            foreach (ExportListModel selection in ViewModel.SettingList)
            {
                ViewModel.OutputList.Add(selection);
            }
            ViewModel.SettingList.Clear();
            checkExecutable();
        }

        /// <summary>
        /// クリアボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.InitializeGeneral();
            checkExecutable();
        }
        #endregion

        #region 備品設定

        /// <summary>
        /// 選択ボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectBihin_Click(object sender, RoutedEventArgs e)
        {
            if (this.ListBoxSettingBihin.SelectedItems == null)
            {
                return;
            }

            // This is the same copy-then-move pattern as Select_Click, applied to the equipment
            // lists.
            var selectedItems = new List<ExportListModel>();
            foreach (ExportListModel selectedItem in this.ListBoxSettingBihin.SelectedItems)
            {
                selectedItems.Add(selectedItem);
            }

            foreach (var selectedItem in selectedItems)
            {
                ViewModel.OutputListBihin.Add(selectedItem);
                ViewModel.SettingListBihin.Remove(selectedItem);
            }

            ViewModel.OutputListBihin = ViewModel.OutputListBihin.OrderBy(x => x.Index).ToObservableCollection();
            checkExecutable();
        }

        /// <summary>
        /// 全選択ボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllSelectBihin_Click(object sender, RoutedEventArgs e)
        {
            // This mirrors AllSelect_Click for the equipment lists, with InitializeBihin as the
            // reset.
            ViewModel.InitializeBihin();
            foreach (ExportListModel selection in ViewModel.SettingListBihin)
            {
                ViewModel.OutputListBihin.Add(selection);
            }
            ViewModel.SettingListBihin.Clear();
            checkExecutable();
        }

        /// <summary>
        /// クリアボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearBihin_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.InitializeBihin();
            checkExecutable();
        }
        #endregion

        #region 出力設定

        /// <summary>
        /// 出力可/ 不可チェック
        /// </summary>
        /// <returns></returns>
        private bool checkExecutable()
        {
            // Output is allowed when at least one of the two output lists has an entry. Every
            // handler that changes the lists calls this method so the flag never goes stale.
            ViewModel.Executable = ViewModel.OutputList.Count > 0 || ViewModel.OutputListBihin.Count > 0;
            return ViewModel.Executable;
        }

        /// <summary>
        /// 出力ボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Execute_Click(object sender, RoutedEventArgs e)
        {
            // This check repeats the rule in checkExecutable but also shows a message, so the
            // handler still stops when both lists are empty.
            if (IsError())
            {
                return;
            }

            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling the folder picker ends the export before anything is created on disk.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var folderPath = dialog.SelectedPath;

            // フォルダを生成する
            var folderName = Path.Combine(folderPath, DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
            // The folder name is the current local time as year, month, day, then hours, minutes
            // and seconds. Each export therefore gets its own folder, unless two run within the
            // same second.
            Directory.CreateDirectory(folderName);

            // 保存用csvファイル名
            var ext = ".csv";
            List<IMapper> exportObjects = new List<IMapper>();

            // 設定 出力リストから取得
            foreach (var item in ViewModel.OutputList)
            {
                // One list entry can produce several CSV files. For example, Room adds three
                // mappers and Tategu adds two, so selecting both yields five files. Types not
                // handled here add nothing.
                switch (item.Type)
                {
                    case BackupType.Setting:
                        exportObjects.Add(new SettingMapper());
                        break;
                    case BackupType.SettingImage:
                        exportObjects.Add(new SettingImageMapper());
                        break;
                    case BackupType.Floor:
                        exportObjects.Add(new FloorListMapper());
                        break;
                    case BackupType.Room:
                        exportObjects.Add(new RoomListNameMapper());
                        exportObjects.Add(new RoomGroupListMapper());
                        exportObjects.Add(new RoomListMapper());
                        break;
                    case BackupType.Tategu:
                        exportObjects.Add(new TateguGroupListMapper());
                        exportObjects.Add(new TateguListMapper());
                        break;
                    case BackupType.Bihin:
                        exportObjects.Add(new BihinGroupListMapper());
                        exportObjects.Add(new BihinListMapper());
                        break;
                    case BackupType.ColorPattern:
                        exportObjects.Add(new ColorPatternListMapper());
                        exportObjects.Add(new ColorPatternMapper());
                        break;
                    default:
                        break;
                }
            }

            // 備品情報出力可否
            bool isBihinData = false;
            // 備品 出力リストから取得
            if (ViewModel.IsAvailableBihinExport)
            {
                foreach (var item in ViewModel.OutputListBihin)
                {
                    switch (item.Type)
                    {
                        case BackupType.Bihin:
                            exportObjects.Add(new BihinGroupListMapper());
                            exportObjects.Add(new BihinListMapper());
                            break;
                        case BackupType.BihinData:
                            // 備品情報追加
                            isBihinData = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            // エラー分岐用変数
            bool isError = false;
            foreach (var item in exportObjects)
            {
                // Each mapper writes to its own Shift_JIS file named GetName() plus .csv, and any
                // existing file of that name is overwritten. The writer is disposed per file, even
                // when Export throws.
                using (System.IO.StreamWriter outputStream = new System.IO.StreamWriter(System.IO.Path.Combine(folderName, item.GetName() + ext), false, Encoding.GetEncoding("Shift_JIS")))
                using (CsvWriter csvWriter = new CsvWriter(outputStream))
                {
                    // Every file gets a header row and fully quoted fields, laid out by the map
                    // that the mapper itself supplies.
                    csvWriter.Configuration.HasHeaderRecord = true;
                    csvWriter.Configuration.QuoteAllFields = true;
                    csvWriter.Configuration.RegisterClassMap(item.GetMap());
                    try
                    {
                        item.Export(csvWriter);
                    }
                    catch (Exception err)
                    {
                        Console.WriteLine(err);
                        // When CsvHelper attached its own detail to the exception, that detail is
                        // shown with the message. Any other failure gets a generic backup-failure
                        // message.
                        if (err.Data.Contains("CsvHelper"))
                        {
                            MessageBox.Show(err.Message + "\n" + err.Data["CsvHelper"].ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else {
                            MessageBox.Show("バックアップに失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        isError = true;
                        // A failed mapper does not stop the export. Its partly written file stays
                        // in the folder, the error flag suppresses the success message, and the
                        // next mapper still runs.
                        continue;
                    }
                }
            }

            // 備品情報
            if (this.ViewModel.IsAvailableBihinExport & isBihinData)
            {
                // バックアップ用備品ファイルのファイル名一覧を取得する
                string[] backupBihinFileNameList = Directory.GetFiles(
                    Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN));
                // バックアップ用備品を、出力先フォルダにコピー
                foreach (string fileName in backupBihinFileNameList)
                {
                    // esp、figファイルというファイル名の規則を手がかりに、バックアップ用備品ファイルであると判断する
                    if (new System.Text.RegularExpressions.Regex(@"(\.esp|\.fig)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).IsMatch(fileName))
                    {
                        // Each file is copied under its own name into the new folder, and a failed
                        // copy is logged and reported without stopping the loop. File.Copy here
                        // does not overwrite, so a name clash with a CSV already written would
                        // throw.
                        try
                        {
                            string onlyfilename = System.IO.Path.GetFileName(fileName);
                            System.IO.File.Copy(fileName, Path.Combine(folderName, onlyfilename));
                        }
                        catch (Exception err)
                        {
                            MainWindow.logger.Error(err.Message);
                            System.Windows.MessageBox.Show("備品ファイル(" + fileName + ")のコピーに失敗しました。");
                            isError = true;
                        }
                    }
                }
            }

            // エラーがなければ、バックアップ成功メッセージを表示する
            if (!isError)
            {
                // The success message, with the output path, appears only when neither the CSV
                // writing nor the file copying reported an error.
                System.Windows.MessageBox.Show("バックアップが完了しました。\n(保存先：" + folderName + ")", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // The dialog closes after every completed attempt, including failed ones, so the error
            // dialogs are the only record the user sees.
            Close();
        }

        /// <summary>
        /// キャンセルボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here still raises Window_Closing, so the position is saved on cancel too.
            Close();
        }
        #endregion

        #endregion

        #region チェック
        /// <summary>
        /// 出力対象チェック
        /// </summary>
        /// <returns></returns>
        private bool IsError()
        {
            // Returns true when there is nothing to export, after telling the user. Execute_Click
            // treats true as a reason to abort.
            if (ViewModel.OutputList.Count == 0 && ViewModel.OutputListBihin.Count == 0)
            {
                MessageBox.Show("出力対象が選択されていません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            
            return false;
        }
        #endregion
    }
}

/*
 * Holds the state of the settings export dialog: two fixed candidate lists, one for general
 * settings and one for bihin settings, each paired with an initially empty output list, plus an
 * Executable flag and whether the plan allows bihin export, which is false when no plan is loaded.
 * InitializeGeneral and InitializeBihin each rebuild only their own pair from scratch, so calling
 * one discards the choices made so far for that group alone. Every list setter replaces the whole
 * collection and notifies unconditionally.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Collections.ObjectModel;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// バックアップ設定エクスポートダイアログのビューモデル
    /// </summary>
    public class BackupSettingExportDialogViewModel : ViewModelBase
    {
        private ObservableCollection<ExportListModel> settingList;
        private ObservableCollection<ExportListModel> outputList;
        private ObservableCollection<ExportListModel> settingListBihin;
        private ObservableCollection<ExportListModel> outputListBihin;
        private bool executable;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BackupSettingExportDialogViewModel()
        {
            // 備品ファイルの出力は契約で使えないことがある
            IsAvailableBihinExport = AppStorage.Instance.Plan?.CheckPlan(Plan.CheckType.bihinFileInOut, this) ?? false;
            // Both groups start with every candidate offered and nothing chosen for output.
            InitializeGeneral();
            InitializeBihin();
        }

        /// <summary>
        /// 一般設定を未選択に戻す
        /// </summary>
        public void InitializeGeneral()
        {
            // Each candidate carries its position as Index (0 to 5 here), its backup type and its
            // display text; the list is replaced with new objects rather than cleared, so bound
            // views get a property change and rebind, and items held from an earlier list no
            // longer belong to it.
            SettingList = new ObservableCollection<ExportListModel>
            {
                new ExportListModel(0, BackupType.Setting, "基本設定"),
                new ExportListModel(1, BackupType.SettingImage, "画像設定"),
                new ExportListModel(2, BackupType.Floor, "階設定"),
                new ExportListModel(3, BackupType.Room, "部屋設定"),
                new ExportListModel(4, BackupType.Tategu, "建具設定"),
                new ExportListModel(5, BackupType.ColorPattern, "カラーパターン設定"),
            };
            // A new empty collection, so nothing from a previous selection carries over.
            OutputList = new ObservableCollection<ExportListModel>();
        }

        /// <summary>
        /// 備品設定を未選択に戻す
        /// </summary>
        public void InitializeBihin()
        {
            // Same layout as the general list, with its own indexes starting again at 0.
            SettingListBihin = new ObservableCollection<ExportListModel>
            {
                new ExportListModel(0, BackupType.Bihin, "備品設定"),
                new ExportListModel(1, BackupType.BihinData, "追加備品ファイル"),
            };
            OutputListBihin = new ObservableCollection<ExportListModel>();
        }

        /// <summary>
        /// 一般設定の選択候補
        /// </summary>
        public ObservableCollection<ExportListModel> SettingList
        {
            get { return settingList; }
            set
            {
                settingList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 一般設定の出力対象
        /// </summary>
        public ObservableCollection<ExportListModel> OutputList
        {
            get { return outputList; }
            set
            {
                outputList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 備品設定の選択候補
        /// </summary>
        public ObservableCollection<ExportListModel> SettingListBihin
        {
            get { return settingListBihin; }
            set
            {
                settingListBihin = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 備品設定の出力対象
        /// </summary>
        public ObservableCollection<ExportListModel> OutputListBihin
        {
            get { return outputListBihin; }
            set
            {
                outputListBihin = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 実行可能かどうか
        /// </summary>
        public bool Executable
        {
            get { return executable; }
            set
            {
                // Repeated assignments of the same value raise no notification.
                if (executable == value) return;
                executable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 備品を出力できる契約かどうか
        /// </summary>
        public bool IsAvailableBihinExport { get; }
    }

    /// <summary>
    /// エクスポートリストの一件
    /// </summary>
    public class ExportListModel
    {
        /// <summary>
        /// All three values are set once here and are read-only afterward.
        /// </summary>
        public ExportListModel(int index, BackupType type, string text)
        {
            Index = index;
            Type = type;
            Text = text;
        }

        /// <summary>
        /// 並び順
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// 出力する設定の種類
        /// </summary>
        public BackupType Type { get; }

        /// <summary>
        /// 表示名
        /// </summary>
        public string Text { get; }

        public override string ToString()
        {
            // List controls that show items without a template display this text.
            return Text;
        }
    }
}

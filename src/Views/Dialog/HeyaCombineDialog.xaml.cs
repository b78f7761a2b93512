/*
 * Shows a list of room names for combining rooms, filled either from the CAD elements in
 * SelectedList or from the RoomList entries in AllList, depending on KindSelector. The caller sets
 * SelectedList and AllList before changing KindSelector, because the setter rebuilds the ListBox
 * at once. Picking an entry sets IsListSelected, and each rebuild clears it; both raise
 * PropertyChanged for the bindings set up by DataContext = this. The combine button invokes
 * closeDelegate while the window is still open, so the owner can read SelectedIndex and
 * KindSelector, and then closes. The window position is restored from Settings on load and saved
 * on close.
 */
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Properties;
using IxbeZo.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// 部屋のコンバイン
    /// </summary>
    public partial class HeyaCombineDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 閉じるときのメソッド
        /// </summary>
        /// <param name="sender"></param>
        public delegate void CloseDelegate(object sender);
        /// <summary>
        /// Invoked only by the combine button, and before Close. Cancel or closing the window never
        /// calls it.
        /// </summary>
        public CloseDelegate closeDelegate;
        /// <summary>
        /// 選択リストリストセレクター
        /// </summary>
        public enum ListSelector
        {
            selected,
            all
        }

        /// <summary>
        /// 選択した部屋のリスト
        /// </summary>
        public List<CadElement> SelectedList { get; set; }

        /// <summary>
        /// 選択した部屋のスタイルの部屋リスト
        /// </summary>
        public List<RoomList> AllList { get; set; }

        /// <summary>
        /// リストセレクター
        /// </summary>
        public ListSelector KindSelector
        {
            get
            {
                return kindSelector;
            }
            set
            {
                // Only a changed value rebuilds the list. The backing field starts at selected,
                // the enum's first member, so assigning selected before any other value leaves the
                // ListBox unfilled.
                if (value != kindSelector)
                {
                    switch (value)
                    {
                        case ListSelector.selected:
                            SelectedRoomList();
                            break;
                        case ListSelector.all:
                            AllRoomList();
                            break;
                        default:
                            break;
                    }
                }
                // The field is stored after the rebuild, so during SelectedRoomList or AllRoomList
                // the getter still returns the previous value.
                this.kindSelector = value;
            }
        }
        private ListSelector kindSelector;

        /// <summary>
        /// リストで部屋が選択されたかどうか
        /// </summary>
        public bool IsListSelected
        {
            get
            {
                return isListSelected;
            }
            set
            {
                this.isListSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsListSelected"));
            }
        }
        private bool isListSelected;

        /// <summary>
        /// 付属物削除のチェックボックスのチェック判定（初期値1つ目をcheck）
        /// </summary>
        public bool IsCheckedTateguDelete
        {
            get
            {
                return isCheckedTateguDelete;
            }
            set
            {
                this.isCheckedTateguDelete = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsCheckedTateguDelete"));
                }
            }
        }
        /// <summary>
        /// Starts true, so the delete option is checked when the dialog first opens.
        /// </summary>
        private bool isCheckedTateguDelete = true;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public HeyaCombineDialog()
        {
            InitializeComponent();

            // バインディングの設定
            this.DataContext = this;

        }

        /// <summary>
        /// ダイアログロード時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ここでWindowの配置を動的に決める
            var p = CommonUtils.GetWindowPoint((Owner as MainWindow).CadView,
                new Point(Settings.Default.Window_HeyaCombineDialog_Left, Settings.Default.Window_HeyaCombineDialog_Top));
            // The position comes from CommonUtils.GetWindowPoint using the owner's CadView and the
            // saved Left/Top. Owner must therefore be a MainWindow, because the cast result is
            // dereferenced directly.
            Left = p.X;
            Top = p.Y;
        }

        /// <summary>
        /// 選択した部屋のスタイルの部屋リストを表示する
        /// </summary>
        public void SelectedRoomList()
        {
            RoomList.Items.Clear();
            // A null SelectedList leaves the list empty. Every element must be a CadRoom, since
            // the cast result is dereferenced directly.
            if (SelectedList == null)
                return;
            foreach (var i in SelectedList)
            {
                RoomList.Items.Add((i as CadRoom).baseName);
            }
            // Reset after the items are refilled, so no selection carried over from the old items
            // leaves the flag true.
            IsListSelected = false;
        }

        /// <summary>
        /// 部屋スタイル全部屋リストを表示する
        /// </summary>
        public void AllRoomList()
        {
            RoomList.Items.Clear();
            var selectStyle = SettingsStorage.Instance.UserSetting.Room_list_seq;
            // Unlike SelectedList, AllList has no null check here. Names are added in list order,
            // so a list index maps straight back to AllList.
            foreach (var r in AllList)
            {
                RoomList.Items.Add(r.Room_disp_name);
            }
            IsListSelected = false;
        }

        /// <summary>
        /// ダイアログがクローズする際発生するイベント
        /// ここで座標を保存する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a Normal window saves its coordinates, so a minimized or maximized state never
            // overwrites the stored position.
            if (this.WindowState == WindowState.Normal)
            {
                Settings.Default.Window_HeyaCombineDialog_Left = this.Left;
                Settings.Default.Window_HeyaCombineDialog_Top = this.Top;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// キャンセルボタンが押された時発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// コンバインボタンが押された時発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonMix_Click(object sender, RoutedEventArgs e)
        {
            // Runs before Close, so the handler can still read RoomList.SelectedIndex from the
            // live ListBox.
            closeDelegate?.Invoke(this);
            Close();
        }

        /// <summary>
        /// 部屋リストの選択が変わった時発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RoomList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set on every selection change, including one that clears the selection.
            IsListSelected = true;
        }

        /// <summary>
        /// 選択した部屋のリスト表示数を返す
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                // Returns the ListBox index, or -1 when nothing is selected. Items are added in
                // source order, so it indexes SelectedList or AllList, whichever KindSelector last
                // loaded.
                return RoomList.SelectedIndex;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Edits room styles. It shows the style names, and shows the rooms of the displayed style through
 * HeyaGroupViewModel, sorted by group. Save, duplicate (Add) and Delete write to the user database
 * through DBAccess. After each successful write, SettingsStorage is reloaded from the database and
 * ChangeDB is set, and Window_Closing then calls closeDelegate so the owner can refresh. Save
 * writes RoomLists under CurrentStyle's List_seq. Add copies RoomLists into a new style under a
 * unique name typed in TextBoxName. Both close the dialog on success. The delete button and menu
 * entry are disabled through IsNotDeletable for base styles and for the current style.
 */
using IxbeZo.Constants;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Properties;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// 部屋スタイルのダイアログです。
    /// </summary>
    public partial class HeyaStyleDialog : Window, INotifyPropertyChanged
    {
        public delegate void CloseDelegate(object sender);
        /// <summary>
        /// Called from Window_Closing whenever ChangeDB is true, so it fires on any close after a
        /// write, including Cancel after a delete.
        /// </summary>
        public CloseDelegate closeDelegate;

        /// <summary>
        /// 部屋スタイルのリストです
        /// </summary>
        public List<RoomListName> RoomListNames
        {
            get
            {
                return roomListNames;
            }
            set
            {
                roomListNames = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RoomListNames"));
                }
            }
        }

        private List<RoomListName> roomListNames;

        /// <summary>
        /// 選択された部屋スタイルです
        /// </summary>
        public RoomListName RoomListName
        {
            get
            {
                return roomListName;
            }
            set
            {
                roomListName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RoomListName"));
                }
            }
        }

        private RoomListName roomListName;

        /// <summary>
        /// RoomListです
        /// </summary>
        public List<RoomList> RoomLists { get; set; }

        /// <summary>
        /// 部屋の編集です. RoomListsの部屋をそのまま書き換え、保存で書き込まれます
        /// </summary>
        public HeyaGroupViewModel HeyaGroup { get; }

        /// <summary>
        /// 現在のスタイルです
        /// </summary>
        public RoomListName CurrentStyle { get; set; }

        /// <summary>
        /// DBに変更があったかどうか
        /// </summary>
        public bool ChangeDB { get; set; }

        /// <summary>
        /// 一時的に保持する値
        /// </summary>
        private string PrevText { get; set; }

        /// <summary>
        /// Matches any single character from the escaped set placed in a character class.
        /// TextBox_PreviewTextInput uses it to swallow typed characters that cannot appear in a
        /// Windows file name.
        /// </summary>
        private readonly Regex InvalidFileRegex = new Regex
      (string.Format("[{0}]", Regex.Escape(@"<>:""/\|?*")));

        /// <summary>
        /// 部屋スタイルダイアログ
        /// </summary>
        /// <param name="roomList">表示中のスタイルの部屋リスト</param>
        /// <param name="styleList">スタイルリスト</param>
        /// <param name="selectedStyle">選択しているスタイル</param>
        public HeyaStyleDialog(List<RoomList> roomList, List<RoomListName> styleList, RoomListName selectedStyle)
        {
            InitializeComponent();
            RoomLists = roomList;
            RoomListNames = styleList;
            RoomListName = selectedStyle;
            // 表示部屋スタイルまでスクロール
            ListBoxRoomName.ScrollIntoView(RoomListName);
            // CurrentStyle keeps the constructor's style for the whole dialog. Save, Add and
            // IsNotDeletable all use it, whatever style is later selected in the list.
            CurrentStyle = selectedStyle;
            ChangeDB = false;

            // The group list comes from the shared SettingsStorage, not from the constructor
            // arguments. RoomList gets the same list object that RoomLists holds.
            HeyaGroup = new HeyaGroupViewModel
            {
                RoomListName = selectedStyle,
                RoomList = roomList,
                RoomGroupList = SettingsStorage.Instance.UserRoomGroupList,
            };
            //床スタイル一覧作成
            DrawUtils.CreateHatchingStyle(ComboBoxFloorStyle, 3.0, true);
            // Each picker callback copies its current colour into HeyaGroup as soon as the picker
            // reports a change.
            RoomColorPicker.changeColorDelegate = sender => HeyaGroup.Color = RoomColorPicker.CurrentColor.Color;
            FloorColorPicker.changeColorDelegate = sender => HeyaGroup.FloorColor = FloorColorPicker.CurrentColor.Color;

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
            // Setting the group combo to index 0 right after this raises
            // ComboBoxGroup_SelectionChanged, which fills ViewList and selects that group's first
            // room.
            this.ListBoxRoomName.Focus();
            // 最初のグループの部屋を表示
            this.ComboBoxGroup.SelectedIndex = 0;
        }

        /// <summary>
        /// ダイアログがクローズする際発生するイベント
        /// ここで座標を保存し、DBに変更があれば通知する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a Normal window saves its position, so minimized or maximized coordinates are
            // never stored.
            if (this.WindowState == WindowState.Normal)
            {
                Settings.Default.Window_HeyaStyleDialog_Left = this.Left;
                Settings.Default.Window_HeyaStyleDialog_Top = this.Top;
                Settings.Default.Save();
            }

            // 変更ある場合は、bool値を送信する
            if (ChangeDB)
            {
                // Runs after the position save, whichever button or action closed the window.
                closeDelegate?.Invoke(this);
            }
        }

        /// <summary>
        /// [キャンセル]ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// [複製]クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            this.Add();
        }

        /// <summary>
        /// [保存]ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.Save();
        }

        /// <summary>
        /// [削除]ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            this.Delete();
        }

        /// <summary>
        /// コンテキストメニュー「削除」がクリックされた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            this.Delete();
        }

        /// <summary>
        /// コンテキストメニューが開く時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            // Expects the delete entry to be the menu's first item. If that item is not a
            // MenuItem, the menu is left unchanged.
            var contextMenuDelete = RoomNameContextMenu.Items[0] as MenuItem;
            if (contextMenuDelete != null)
                contextMenuDelete.IsEnabled = !this.IsNotDeletable();
        }

        /// <summary>
        /// 部屋リストの選択が変わった時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxRoomName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected, delete is always disabled. Otherwise IsNotDeletable decides,
            // based on the RoomListName property.
            if (ListBoxRoomName.SelectedItem == null)
            {
                this.ButtonDelete.IsEnabled = false;
                return;
            }

            this.ButtonDelete.IsEnabled = !this.IsNotDeletable();
        }

        /// <summary>
        /// 部屋のグループの選択が変わった時. そのグループの部屋を並べ、最初の部屋を選択する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBoxGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not a RoomGroupList, such as a cleared one, leaves the current
            // room view unchanged.
            var group = ComboBoxGroup.SelectedItem as RoomGroupList;
            if (group == null)
            {
                return;
            }

            // Example: a group whose rooms have Disp_code 3, 1, 2 gives a ViewList ordered 1, 2,
            // 3, and the Disp_code 1 room becomes SelectedRoom. An empty group gives a null
            // SelectedRoom.
            HeyaGroup.ViewList = HeyaGroup.RoomList.Where(x => x.Group_id == group.Group_id).OrderBy(x => x.Disp_code).ToList();
            HeyaGroup.SelectedRoom = HeyaGroup.ViewList.FirstOrDefault();
        }

        /// <summary>
        /// [画像選択]クリック. テクスチャーの画像を選ぶ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextureButton_Click(object sender, RoutedEventArgs e)
        {
            // テクスチャーがONの時のみ動かす
            if (HeyaGroup.SelectedRoom == null || !HeyaGroup.IsTexture)
            {
                return;
            }

            // The texture folder sits under the data directory; a missing folder stops here with
            // an error box instead of opening the picker.
            string folderPath = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.TEXTURE_FOLDER);
            if (!Directory.Exists(folderPath))
            {
                MessageBox.Show("テクスチャーのフォルダが見つかりませんでした。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The current image path is passed so the picker can preselect that file and expand
            // the folders above it.
            var dialog = new ImageSelectDialog(folderPath, HeyaGroup.ImageFullPass) { Owner = this };
            // 画像が選ばれずにOKされた時はそのまま
            dialog.closeDelegate = d =>
            {
                // The picker clears its FullPath whenever the highlighted item is not a loadable
                // file, so only a successfully loaded image replaces ImageFullPass.
                if (dialog.ViewModel.FullPath != null)
                {
                    HeyaGroup.ImageFullPass = dialog.ViewModel.FullPath;
                }
            };
            // Modal: closeDelegate has already run, on OK or a double-click, by the time
            // ShowDialog returns.
            dialog.ShowDialog();
        }

        /// <summary>
        /// TextBoxテキスト変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 変更を破棄する場合
            e.Handled = InvalidFileRegex.IsMatch(e.Text);
        }


        /// <summary>
        /// 削除できないリストか
        /// </summary>
        private bool IsNotDeletable()
        {
            // 現在表示されているデータがNullなら処理を帰す
            if (RoomListName == null)
            {
                // With nothing displayed it reports the style as deletable; Delete itself returns
                // early on a null RoomListName.
                return false;
            }
            // 削除できるリストではないか
            if (RoomListName.List_seq == RoomListName.Base_seq ||
                RoomListName.List_name == CurrentStyle.List_name)
            {
                // Example: List_seq 5 with Base_seq 5 is a base style and cannot be deleted.
                // List_seq 7 with Base_seq 5 can be deleted, unless its name equals CurrentStyle's
                // name; that comparison is by name, not by seq.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 削除
        /// </summary>
        private void Delete()
        {
            // 現在表示されているデータがNullなら処理を帰す
            if (RoomListName == null)
            {
                return;
            }

            // Delete does not call IsNotDeletable; it relies on the button and menu entry having
            // been disabled.
            MessageBoxResult result = MessageBox.Show("削除しますか？", "確認",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // Both values are copied out now, because RoomListNames and the stores are replaced
            // after the database call.
            int deleteSeqNo = RoomListName.List_seq;
            int roomBaseSeq = RoomListName.Base_seq;

            //データベースから削除する
            var rtnStyleListFromDB = DBAccess.DeleteRoomListName(DBAccess.GetUserConnectionString(), RoomListName);
            // A null result means the delete failed. Nothing in memory has changed at this point,
            // and ChangeDB stays as it was.
            if (rtnStyleListFromDB == null)
            { //データベースの削除に失敗
                MessageBox.Show("データーベースの削除に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //DataStoreを更新する
            SettingsStorage.Instance.UserRoomListName = DBAccess.SelectRoomListName(DBAccess.GetUserConnectionString());
            // Names and rooms are both reloaded from the database rather than edited in memory, so
            // the stores match what the delete left behind.
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString());


            //表示用スタイルも更新
            RoomListNames = SettingsStorage.Instance.UserRoomListName;

            // Any deleted style changes the store, so the owner is told when the dialog closes.
            this.ChangeDB = true;

            // 表示された部屋スタイルを削除した場合
            if (SettingsStorage.Instance.UserSetting.Room_list_seq == deleteSeqNo)
            {
                // 削除したスタイルのBaseのスタイルを表示
                var base_roomName = SettingsStorage.Instance.UserRoomListName.Where(x => x.List_seq == roomBaseSeq).AsEnumerable().FirstOrDefault();
                // If the base style no longer exists, the first reloaded style is used. An empty
                // list makes ElementAt(0) throw.
                if (base_roomName == null)
                {
                    base_roomName = SettingsStorage.Instance.UserRoomListName.ElementAt(0);
                }

                //設定にBaseの部屋スタイルを登録する
                SettingsStorage.Instance.UserSetting.Room_list_seq = base_roomName.List_seq;
                // If UpdateSetting returns null, the in-memory setting keeps the new Room_list_seq
                // even though the database copy was not updated.
                var rtnSetting = DBAccess.UpdateSetting(DBAccess.GetUserConnectionString(), SettingsStorage.Instance.UserSetting);
                if (rtnSetting != null)
                {
                    SettingsStorage.Instance.UserSetting = rtnSetting;
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void Save()
        {
            // 入力チェック. 名称が入力されている場合は処理中断
            string textName = this.TextBoxName.Text;
            // TextBoxName is the input for Add, so Save stops while it holds any non-blank text.
            // Null, empty or whitespace-only text lets Save go on.
            if (!string.IsNullOrEmpty(textName) && !string.IsNullOrWhiteSpace(textName))
            {
                MessageBox.Show("スタイル名を削除してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                this.TextBoxName.Focus();
                return;
            }

            // 部屋スタイルにデータ保存
            var rtnStyleListFromDB = DBAccess.UpdateRoomLists(DBAccess.GetUserConnectionString(), RoomLists, CurrentStyle.List_seq);
            // Null means the write failed. The stores are not reloaded, ChangeDB is unchanged, and
            // the dialog stays open.
            if (rtnStyleListFromDB == null)
            { //データベースの登録に失敗
                MessageBox.Show("データーベースの登録に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 保存完了のメッセージ
            MessageBox.Show("現在のスタイルを更新しました。", "更新", MessageBoxButton.OK, MessageBoxImage.Information);

            // DBacessで情報取得しストアを更新する
            SettingsStorage.Instance.UserRoomListName = DBAccess.SelectRoomListName(DBAccess.GetUserConnectionString());
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString());
            // The setting is reloaded along with names and rooms, so the store reflects whatever
            // the database now holds for all three.
            SettingsStorage.Instance.UserSetting = DBAccess.SelectSetting(DBAccess.GetUserConnectionString());

            // Close raises Window_Closing, which sees ChangeDB and notifies the owner through
            // closeDelegate.
            this.ChangeDB = true;

            this.Close();
        }

        /// <summary>
        /// 複製
        /// </summary>
        private void Add()
        {
            string newName = this.TextBoxName.Text;

            // 入力チェック. 名称が空白もしくは、空文字の場合は処理中断
            if (string.IsNullOrEmpty(newName) || string.IsNullOrWhiteSpace(newName))
            {
                MessageBox.Show("スタイル名を入力してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                this.TextBoxName.Focus();
                return;
            }

            var newNameList = SettingsStorage.Instance.UserRoomListName;
            // Names are compared with ordinal string equality, untrimmed, so "A" and "A " count as
            // different styles.
            if (newNameList.Count(x => x.List_name == newName) > 0)
            { // 入力された値が存在しているかチェックする.
                MessageBox.Show("すでに登録されています。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                this.TextBoxName.Focus();
                return;
            }

            // 部屋スタイルに新規データ登録

            // 登録する情報を設定
            var rtn = new RoomListName();
            // Example: existing List_seq 1, 2, 5 and Disp_code 10, 20 give the new style List_seq
            // 6 and Disp_code 21. Max throws if the store is empty.
            rtn.List_seq = newNameList.Max(x => x.List_seq) + 1;
            rtn.List_name = newName;
            rtn.Disp_code = newNameList.Max(x => x.Disp_code) + 1;
            var baseSeq = newNameList.Where(x => x.List_seq == CurrentStyle.List_seq).FirstOrDefault();
            // The copy inherits CurrentStyle's Base_seq, not its List_seq, so a copy of a copy
            // still points at the original base. CurrentStyle must exist in the store, otherwise
            // baseSeq is null.
            rtn.Base_seq = baseSeq.Base_seq;

            //新規部屋スタイルを作成
            var rtnStyleListFromDB = DBAccess.UpdateRoomListName(DBAccess.GetUserConnectionString(), rtn, this.RoomLists);
            // A null result means nothing was created. The dialog stays open and the typed name is
            // kept.
            if (rtnStyleListFromDB == null)
            { //データベースの登録に失敗
                MessageBox.Show("データーベースの登録に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // 保存完了のメッセージ
            MessageBox.Show("現在のスタイルを" + newName + "で複製しました。", "保存", MessageBoxButton.OK, MessageBoxImage.Information);

            // DBacessで情報取得しストアを更新する
            SettingsStorage.Instance.UserRoomListName = DBAccess.SelectRoomListName(DBAccess.GetUserConnectionString());
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString());
            SettingsStorage.Instance.UserSetting = DBAccess.SelectSetting(DBAccess.GetUserConnectionString());

            //表示用データの更新
            this.RoomListNames = (from s in DBAccess.SelectRoomListName(DBAccess.GetUserConnectionString())
                                  orderby s.Disp_code
                                  select s).ToList();

            // 入力部分のクリア
            this.TextBoxName.Clear();

            // Set before Close so that Window_Closing reports the new style to the owner.
            this.ChangeDB = true;

            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Provides the settings panel where the user chooses which rooms of the current room list are
 * favorites, and in what order. Initialize loads three things into the view model: the room
 * groups, the rooms of the list selected by Room_list_seq, and the current favorites. The buttons
 * then move cloned rooms between HeyaList and FavoriteList, and reorder favorites by swapping
 * their Favorite codes, all in memory. Nothing is written until ButtonSave_Click or Restore calls
 * UpdateRoomListsFavorite, and after that both reload the cached UserRoomList.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// HeyaFavoriteSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class HeyaFavoriteSetting : System.Windows.Controls.UserControl
    {
        public HeyaFavoriteSetting()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the controls built from the XAML exist before the
            // lists are filled.
            this.Initialize();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Each query filters on the user's Room_list_seq. HeyaList keeps every room of
                // that list, favorites included, while FavoriteList keeps only rooms with a
                // nonzero Favorite code, sorted by that code so list position matches the stored
                // order.
                this.ViewModel.HeyaGroupList = DBAccess.SelectRoomGroupList(DBAccess.GetUserConnectionString()).ToObservableCollection();
                this.ViewModel.HeyaList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString()).Where(x => x.Seq == SettingsStorage.Instance.UserSetting.Room_list_seq).ToList();
                this.ViewModel.FavoriteList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString()).Where(x => x.Seq == SettingsStorage.Instance.UserSetting.Room_list_seq && x.Favorite != 0).OrderBy(x => x.Favorite).ToObservableCollection();
            }
            catch (Exception ex)
            {
                // A failure is only written to the console; assignments made before the failing
                // query stay in place and the control still loads.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// グループ切り替え処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxHeyaGroupList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The as casts yield null when the selection is cleared or holds another type, and the
            // next check turns that into a no-op.
            var selectedItem = (sender as ListBox).SelectedItem as RoomGroupList;

            if (selectedItem == null)
            {
                return;
            }

            this.ViewModel.GroupId = selectedItem.Group_id;

            //部屋一覧を取得
            this.ViewModel.SetHeyaList();

            // Selecting the first room keeps a room selected after a group change; the null check
            // skips this while the named list box is not yet assigned.
            if (0 < this.ViewModel.HeyaViewList.Count && this.ListBoxHeyaList != null)
            {
                this.ListBoxHeyaList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// お気に入り紐づけ操作 追加ボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.Room == null)
            {
                return;
            }

            // A clone is added so that setting the new Favorite code does not change the object
            // still held in HeyaList. The code is one above the current maximum: with favorites
            // coded 1, 2 and 5 the new room gets 6, and with no favorites it gets 1.
            var favoriteRoom = (RoomList)this.ViewModel.Room.Clone();
            favoriteRoom.Favorite = this.GetMaxFavoriteCode() + 1;
            this.ViewModel.FavoriteList.Add(favoriteRoom);

            // Removing the original and then calling SetHeyaList takes the room out of the
            // displayed room list.
            this.ViewModel.HeyaList.Remove(ViewModel.Room);

            //部屋一覧を再取得
            this.ViewModel.SetHeyaList();

            //お気に入りリストの選択状態が解除されている場合は、0番目を選択する
            if (this.ListBoxFavoriteList.SelectedIndex < 0 && this.ListBoxFavoriteList.Items.Count > 0)
                this.ListBoxFavoriteList.SelectedIndex = 0;
        }

        /// <summary>
        /// お気に入り紐づけ操作 解除ボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.FavoriteRoom == null)
            {
                return;
            }

            // The clone goes back with code 0, the value Initialize treats as not a favorite. The
            // remaining favorites are not renumbered, so removing code 2 from 1, 2, 3 leaves 1 and
            // 3, which still sort in the same order.
            var favoriteRemoveRoom = (RoomList)this.ViewModel.FavoriteRoom.Clone();
            favoriteRemoveRoom.Favorite = 0;
            this.ViewModel.HeyaList.Add(favoriteRemoveRoom);

            //部屋一覧を再取得
            this.ViewModel.SetHeyaList();

            this.ViewModel.FavoriteList.Remove(ViewModel.FavoriteRoom);
        }

        /// <summary>
        /// お気に入り紐づけ操作 上へ移動ボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.FavoriteRoom == null)
            {
                return;
            }

            var favoriteRoom = ViewModel.FavoriteRoom;
            RoomList aboveFavoriteRoom = null;
            var isMatch = false;

            // Walking backward, the item visited right after the match is the one above it. If the
            // selected room is first, nothing follows the match and the method returns at the null
            // check. Rooms are matched by Seq and Sub_seq, not by reference.
            for (var i = this.ViewModel.FavoriteList.Count - 1; 0 <= i; i--)
            {
                var tempRoomList = this.ViewModel.FavoriteList[i];
                if (isMatch == true)
                {
                    aboveFavoriteRoom = tempRoomList;
                    break;
                }
                if (tempRoomList.Seq == favoriteRoom.Seq && tempRoomList.Sub_seq == favoriteRoom.Sub_seq)
                {
                    isMatch = true;
                    continue;
                }
            }

            if (aboveFavoriteRoom == null)
            {
                return;
            }
            // Example: favorites are coded 1, 2, 3 and the third is selected. The swap gives it 2
            // and the former second room 3, and the re-sort moves it up one place.
            var tempCodeFavorite = favoriteRoom.Favorite;
            var tempCodeLast = aboveFavoriteRoom.Favorite;
            favoriteRoom.Favorite = tempCodeLast;
            aboveFavoriteRoom.Favorite = tempCodeFavorite;

            // The collection is rebuilt in code order rather than reordered in place, so
            // FavoriteRoom is assigned again afterwards to keep the moved room selected.
            this.ViewModel.FavoriteList = this.ViewModel.FavoriteList.OrderBy(x => x.Favorite).ToObservableCollection();

            this.ViewModel.FavoriteRoom = favoriteRoom;
        }

        /// <summary>
        /// お気に入り紐づけ操作 下へ移動ボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.FavoriteRoom == null)
            {
                return;
            }

            var favoriteRoom = ViewModel.FavoriteRoom;
            RoomList underFavoriteRoom = null;
            var isMatch = false;

            // Mirrors ButtonUp_Click: walking forward, the item after the match is the one below.
            // The last room has no such item, so the method returns without change.
            foreach (var tempRoomList in this.ViewModel.FavoriteList)
            {
                if (isMatch == true)
                {
                    underFavoriteRoom = tempRoomList;
                    break;
                }
                if (tempRoomList.Seq == favoriteRoom.Seq && tempRoomList.Sub_seq == favoriteRoom.Sub_seq)
                {
                    isMatch = true;
                    continue;
                }
            }

            if (underFavoriteRoom == null)
            {
                return;
            }
            var tempCodeFavorite = favoriteRoom.Favorite;
            var tempCodeLast = underFavoriteRoom.Favorite;
            favoriteRoom.Favorite = tempCodeLast;
            underFavoriteRoom.Favorite = tempCodeFavorite;

            this.ViewModel.FavoriteList = this.ViewModel.FavoriteList.OrderBy(x => x.Favorite).ToObservableCollection();

            this.ViewModel.FavoriteRoom = favoriteRoom;
        }

        /// <summary>
        /// お気に入り設定の復元処理
        /// </summary>
        public bool Restore()
        {
            // Default favorites are first looked up under the user's own list seq. When none
            // exist, the user list's name entry supplies Base_seq and the defaults of that base
            // list are used instead; a missing name entry returns false.
            var rooms = SettingsStorage.Instance.DefaultRoomList.Where(x => x.Seq == SettingsStorage.Instance.UserSetting.Room_list_seq).ToList();
            if (rooms == null || rooms.Count == 0)
            {
                //デフォルト選択肢が「お気に入り以外」になっている場合、元々データがないので、ここでデータを取得する
                var roomListName = SettingsStorage.Instance.UserRoomListName.Where(x => x.List_seq == SettingsStorage.Instance.UserSetting.Room_list_seq).FirstOrDefault();
                if (roomListName == null)
                {
                    return false;
                }
                rooms = SettingsStorage.Instance.DefaultRoomList.Where(x => x.Seq == roomListName.Base_seq).ToList();
                if (rooms == null)
                {
                    return false;
                }
            }

            //お気に入りに設定されている部屋のみを抽出する
            var newList = rooms.Where(x => x.Favorite != 0).ToList();

            // Only rooms with a nonzero Favorite code are written, and they are stored under the
            // user's Room_list_seq even when they came from the base list. An empty selection is
            // still passed on. A null result means failure and returns false before the cache is
            // touched.
            var ret = DBAccess.UpdateRoomListsFavorite(DBAccess.GetUserConnectionString(), newList, SettingsStorage.Instance.UserSetting.Room_list_seq);
            if (ret == null)
                return false;

            // Reloads the cached room list so later readers of UserRoomList see the restored
            // favorites.
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString());

            return true;
        }

        /// <summary>
        /// タブ表示切り替え時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeyaFavoriteSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                // Reloading on every show replaces the view model lists, so edits not saved before
                // the panel was hidden are lost. SetHeyaList then rebuilds the displayed rooms
                // from the fresh HeyaList.
                this.Initialize();
                this.ViewModel.SetHeyaList();
            }
        }

        /// <summary>
        /// 部屋連動用のお気に入りコードを取得
        /// </summary>
        private int GetMaxFavoriteCode()
        {
            // The empty case returns 0 because Max throws on an empty sequence, so the first
            // favorite added gets code 1.
            if (this.ViewModel.FavoriteList.Count == 0)
            {
                return 0;
            }
            else
            {
                return this.ViewModel.FavoriteList.Max(x => x.Favorite);
            }
        }

        /// <summary>
        /// 設定情報の更新処理
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">ルーティングイベント</param>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // The whole FavoriteList is written with its current codes for the user's list. A null
            // result is treated as failure, and nothing else is refreshed.
            var ret = DBAccess.UpdateRoomListsFavorite(DBAccess.GetUserConnectionString(), this.ViewModel.FavoriteList.ToList(), SettingsStorage.Instance.UserSetting.Room_list_seq);

            if (ret == null)
            {
                System.Windows.MessageBox.Show("設定情報の更新に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The cache is reloaded from the database before ReloadHeyaList runs, and the success
            // message appears only after both.
            SettingsStorage.Instance.UserRoomList = DBAccess.SelectRoomList(DBAccess.GetUserConnectionString());

            //アプリケーションの情報を更新
            HeyaUserControl.Instance.ReloadHeyaList();

            //完了メッセージ表示
            System.Windows.MessageBox.Show("設定情報を更新しました。", "更新", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

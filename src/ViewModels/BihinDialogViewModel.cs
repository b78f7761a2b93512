/*
 * Backs a dialog where the user shows, hides and deletes items group by group, and nothing reaches
 * the database until Save. The constructor loads the group list from SettingsStorage and all item
 * rows from the user database, then selects group 1. Each assignment to SelectedGroupId rebuilds
 * VisibleList and HiddenList from UserBihinList, leaving out items staged for deletion.
 * SetVisibility and Delete change the shared changedList and deleteList, then assign the current
 * group id again to refresh both lists. Save writes the visibility changes, deletes the staged
 * items and reloads the shared item list in SettingsStorage.
 */
using IxbeZo.Constants;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeZo.ViewModels
{
    public class BihinDialogViewModel : ViewModelBase
    {
        private ObservableCollection<BihinGroupList> bihinGroupLists;
        private ObservableCollection<BihinList> visibleList;
        private ObservableCollection<BihinList> hiddenList;
        /// <summary>
        /// Rows of every group from the user database; SelectedGroupId filters this list, so it is
        /// read many times but loaded only once.
        /// </summary>
        private List<BihinList> userBihinList;
        private int selectedGroupId = 0;
        public bool isDeletable = false;
        /// <summary>
        /// Items the user has deleted. They disappear from both lists at once, but their rows are
        /// only removed in Save.
        /// </summary>
        public ObservableCollection<BihinList> deleteList = new ObservableCollection<BihinList>();
        /// <summary>
        /// Items whose Visibility was changed. The Contains check in SetVisibility keeps one entry
        /// per item, however many times it is toggled.
        /// </summary>
        private List<BihinList> changedList = new List<BihinList>();
        private BihinList selectedItem;


        public BihinDialogViewModel()
        {
            visibleList = new ObservableCollection<BihinList>();
            hiddenList = new ObservableCollection<BihinList>();

            List<BihinGroupList> bihinGroupList = SettingsStorage.Instance.UserBihinGroupList;
            // With no group list, the constructor returns early and leaves BihinGroupLists and
            // UserBihinList null. Later group changes still work, because the filter falls back to
            // an empty list.
            if (bihinGroupList == null)
            {
                return;
            }

            bihinGroupLists = new ObservableCollection<BihinGroupList>(bihinGroupList);
            UserBihinList = DBAccess.SelectBihinList(DBAccess.GetUserConnectionString());
            // Assigning the property rather than the field runs the setter, which fills
            // VisibleList and HiddenList for group 1.
            this.SelectedGroupId = 1;
        }

        public ObservableCollection<BihinGroupList> BihinGroupLists
        {
            get { return bihinGroupLists; }
            set
            {
                bihinGroupLists = value;
                RaisePropertyChanged("BihinGroupLists");
            }
        }

        public ObservableCollection<BihinList> VisibleList
        {
            get { return visibleList; }
            set
            {
                visibleList = value;
                RaisePropertyChanged("VisibleList");
            }
        }

        public ObservableCollection<BihinList> HiddenList
        {
            get { return hiddenList; }
            set
            {
                hiddenList = value;
                RaisePropertyChanged("HiddenList");
            }
        }

        public List<BihinList> UserBihinList
        {
            get { return userBihinList; }
            set
            {
                userBihinList = value;
            }
        }

        public int SelectedGroupId
        {
            get { return selectedGroupId; }
            set
            {
                selectedGroupId = value;
                // 選んだグループの備品を、表示するものとしないものに分ける（削除したものは除く）
                var list = (UserBihinList ?? new List<BihinList>()).Where(x => x.Group_id == value && !deleteList.Contains(x)).OrderBy(x => x.Disp_code).ToList();
                VisibleList = new ObservableCollection<BihinList>(list.Where(x => x.Visibility == 1));
                // Only Visibility 1 counts as shown; 0 or any other value puts the item in the
                // hidden list.
                HiddenList = new ObservableCollection<BihinList>(list.Where(x => x.Visibility != 1));
                // Clearing the selection after each rebuild also sets IsDeletable back to false.
                SelectedItem = null;
            }
        }

        /// <summary>
        /// 選んだ備品. 追加した備品（追加備品フォルダのもの）だけ削除できる
        /// </summary>
        public BihinList SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                // True only when Path begins with the additional-items folder name and a
                // backslash, e.g. that folder + "\\a.dat". A null item or null Path gives false.
                IsDeletable = value?.Path?.StartsWith(CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN + "\\") == true;
            }
        }
        public bool IsDeletable
        {
            get { return isDeletable; }
            set
            {
                // Raises no notification when the value has not changed.
                if (value == this.isDeletable) { return; }
                this.isDeletable = value;
                RaisePropertyChanged("IsDeletable");
            }
        }

        /// <summary>
        /// 備品を表示するか、しないかにして、もう一方のリストへ移す
        /// </summary>
        public void SetVisibility(BihinList item, bool visible)
        {
            if (item == null) return;
            item.Visibility = (byte)(visible ? 1 : 0);
            if (!changedList.Contains(item)) changedList.Add(item);
            // Assigning the same id again runs the setter, which moves the item to the other list
            // and clears the selection.
            SelectedGroupId = selectedGroupId;
        }

        /// <summary>
        /// 選んだ備品を削除するものにする（OKで消す）
        /// </summary>
        public void Delete()
        {
            // IsDeletable is true only for a non-null selected item under the additional folder.
            // The refresh below clears the selection, so the item leaves the lists and cannot be
            // picked again.
            if (!IsDeletable) return;
            deleteList.Add(SelectedItem);
            SelectedGroupId = selectedGroupId;
        }

        /// <summary>
        /// OK. 変えた備品の表示を書き込み、削除した備品を消して、備品の一覧を読み直す. 失敗があればfalse
        /// </summary>
        public bool Save()
        {
            string cs = DBAccess.GetUserConnectionString();
            bool isSuccess = true;
            // Except drops items that are also staged for deletion, so no rows are updated just
            // before they are deleted.
            foreach (var item in changedList.Except(deleteList))
            {
                // &= keeps the result false once any call fails, but the loop still tries every
                // remaining item.
                isSuccess &= DBAccess.UpdateBihinList(cs, item);
            }
            foreach (var item in deleteList)
            {
                isSuccess &= DBAccess.DeleteBihinList(cs, item);
            }
            // Reloads the shared list whether or not the writes succeeded. This object's own
            // UserBihinList is not reloaded.
            SettingsStorage.Instance.UserBihinList = DBAccess.SelectBihinList(cs);
            return isSuccess;
        }
    }
}

/*
 * Lets the user register a CAD figure as a user item, or update one already registered. The window
 * looks up the item's record by its relative path and fills the type, group, class and anchor
 * controls from that record or from the figure itself. On save it writes the figure as XML to a
 * .fig file in the additional-items folder and inserts or updates the record in the user database.
 * Choosing a type repopulates the group list and locks controls through SetView, and radio button
 * clicks keep the view model's anchor in sync. SetVMProperties must run before SaveBihinFileAndDB,
 * because the database call reads the record it fills; afterwards the cached item list and the
 * four side panels are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using System.IO;

using IxbeZo.Constants;

using IxbeZo.ViewModels;
using IxbeZo.Views.Info;

using IxbeZo.CadLib;
using IxbeZo.Data;

using static IxbeZo.Data.Storage.SettingsStorage;

using IxbeZo.Utils;
using System.Windows.Controls;
using System.Windows;
using static IxbeZo.CadLib.CadBihin;

namespace IxbeZo.Views.Dialog
{
    public partial class SaveBihin: Window
    {
        /// <summary>
        /// Figure serialized to the .fig file on save; it is kept as passed and is not modified in
        /// this class.
        /// </summary>
        private CadFigure cadFig;

        public SaveBihin(CadBihin bihin, CadFigure cadFigure)
        {
            this.InitializeComponent();

            ViewModel.cadbihin = bihin;
            // True when the item's relative path does not begin with the additional-items folder
            // name.
            ViewModel.IsOriginal = !bihin.relativePath.StartsWith(CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN);

            // Null when no user record has exactly this path, and Initialize then treats the item
            // as new. When a record is found, this is the same instance held in
            // Instance.UserBihinList, so later edits to it also change that cached entry until the
            // list is reread.
            ViewModel.BihinList = Instance.UserBihinList.Find(x => x.Path == bihin.relativePath);

            this.cadFig = cadFigure;

            // Runs after cadbihin and BihinList are assigned, because it reads both to fill the
            // controls.
            Initialize();
        }

        private void Initialize()
        {
            //リスト取得
            List<SaveBihinViewModel.BihinType> list = new List<SaveBihinViewModel.BihinType>();
            // Only the four known groups get a Japanese label; any other enum value is skipped and
            // so cannot be chosen in the type box.
            foreach (bihinGroup b in Enum.GetValues(typeof(bihinGroup)))
            {
                switch (b)
                {
                    case bihinGroup.bihin:
                        list.Add(new SaveBihinViewModel.BihinType("備品", b));
                        break;
                    case bihinGroup.gaikou:
                        list.Add(new SaveBihinViewModel.BihinType("外構", b));
                        break;
                    case bihinGroup.houi:
                        list.Add(new SaveBihinViewModel.BihinType("方位", b));
                        break;
                    case bihinGroup.kaidan:
                        list.Add(new SaveBihinViewModel.BihinType("階段", b));
                        break;
                    default:
                        break;
                }
            }

            ViewModel.ListBihinType = list;

            // No record yet, so the defaults come from the figure itself.
            if (ViewModel.BihinList == null)
            {
                TB_BihinName.Text = ViewModel.cadbihin.name;
                CB_BihinType.SelectedItem = ViewModel.ListBihinType.Find(x => x.TypeName == "備品");

                // The path must contain at least one backslash, because the group name is taken
                // from the second segment: for a path such as Folder\Chairs\A.fig, sp[1] is Chairs
                // and selects the group with that name.
                string[] sp = ViewModel.cadbihin.relativePath.Split('\\');

                CB_GroupList.SelectedItem = ViewModel.ListBihinGroup.Find(x => x.Group_name == sp[1]);
                CB_ClassIdList.SelectedIndex = 0;

                // A fresh record with an empty name, so the same-name check in SaveButton_Click
                // cannot match it; the anchor defaults to the figure's own position type.
                ViewModel.BihinList = new BihinList();
                ViewModel.BihinList.Bihin_name = "";
                ViewModel.BihinList.Init_anchor = (int)ViewModel.cadbihin.posType;
            }
            else
            {
                // Existing record: Class_id is treated as one-based when it is mapped to a list
                // index below, so Class_id 1 selects the first class entry.
                TB_BihinName.Text = ViewModel.BihinList.Bihin_name;

                //備品種別
                if (ViewModel.BihinList.Gaikou == 1)
                {
                    // The flags are tested in the order Gaikou, Houi, Kaidan, so a record with
                    // more than one flag set shows the first; a record with no flag set shows 備品.
                    CB_BihinType.SelectedItem = ViewModel.ListBihinType.Find(x => x.TypeName == "外構");
                }
                else if (ViewModel.BihinList.Houi == 1)
                {
                    CB_BihinType.SelectedItem = ViewModel.ListBihinType.Find(x => x.TypeName == "方位");
                }
                else if (ViewModel.BihinList.Kaidan == 1) 
                {
                    CB_BihinType.SelectedItem = ViewModel.ListBihinType.Find(x => x.TypeName == "階段");
                }
                else
                {
                    CB_BihinType.SelectedItem = ViewModel.ListBihinType.Find(x => x.TypeName == "備品");
                }

                //備品グループ
                CB_GroupList.SelectedItem = ViewModel.ListBihinGroup?.Find(x => x.Group_id == ViewModel.BihinList.Group_id);

                //クラスID
                CB_ClassIdList.SelectedIndex = ViewModel.BihinList.Class_id - 1;
            }

            //初期アンカー設定
            foreach (var p in this.G_PosType.Children)
            {
                // Only radio buttons are considered. Each one's Tag must parse as an integer, or
                // int.Parse throws.
                if (p is System.Windows.Controls.RadioButton)
                {
                    System.Windows.Controls.RadioButton radioButton = p as System.Windows.Controls.RadioButton;

                    int tag = int.Parse(radioButton.Tag.ToString());

                    // The first button whose tag equals the stored anchor is checked. If no tag
                    // matches, no button is checked and PosType keeps its current value.
                    if (tag == ViewModel.BihinList.Init_anchor)
                    {
                        radioButton.IsChecked = true;
                        // Setting IsChecked does not raise Click in WPF, and RadioButton_Click,
                        // which writes ViewModel.PosType, runs only on Click.
                        ButtonExtensions.PerformClick(radioButton);
                        break;
                    }
                }
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton button = sender as RadioButton;
            // The Tag holds the numeric PosType value, so a tag of "3" sets PosType to the enum
            // member whose value is 3.
            this.ViewModel.PosType = (CadLib.CadElement.PosType)int.Parse(button.Tag.ToString());
        }

        private void CmboBihinType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SaveBihinViewModel.BihinType info = ((ComboBox)sender).SelectedItem as SaveBihinViewModel.BihinType;

            List<BihinGroupList> groups = new List<BihinGroupList>();

            switch (info.GroupCode)
            {
                case bihinGroup.bihin:
                    groups = Instance.UserBihinGroupList.Where(x => x.Gaikou == 0).ToList();
                    break;
                case bihinGroup.gaikou:
                    groups = Instance.UserBihinGroupList.Where(x => x.Gaikou == 1).ToList();
                    break;
                case bihinGroup.kaidan:
                    // Stairs offer only the group whose id is 13.
                    groups = Instance.UserBihinGroupList.Where(x => x.Group_id == 13).ToList();
                    break;
                case bihinGroup.houi:
                    // Orientation, like any unlisted type, gets no group list at all.
                    groups = null;
                    break;
                default:
                    groups = null;
                    break;
            }

            SetView(info.GroupCode);

            //リストをセット
            this.ViewModel.ListBihinGroup = groups;
        }

        private void SetView(bihinGroup group)
        {
            // The IsEnabled values set in these branches are overwritten by the two assignments at
            // the end of the method. The branches matter only for the class selection, which is
            // forced to the simple class for gaikou and for every type other than 備品.
            if (group == bihinGroup.bihin)
            {
                this.CB_GroupList.IsEnabled = true;
                this.CB_ClassIdList.IsEnabled = true;
            }
            else if (group == bihinGroup.gaikou)
            {
                this.CB_GroupList.IsEnabled = true;

                //外構はシンプルクラスを固定選択
                this.CB_ClassIdList.SelectedItem = BihinGroupTypeExtentions.BihinClassID["シンプル"];
                this.CB_ClassIdList.IsEnabled = false;
            }
            else
            {
                this.CB_GroupList.IsEnabled = false;

                //方位、階段はシンプル固定クラス
                this.CB_ClassIdList.SelectedItem = BihinGroupTypeExtentions.BihinClassID["シンプル"];
                this.CB_ClassIdList.IsEnabled = false;
            }

            //備品・外構のみ備品グループボックスが使用可能
            this.CB_GroupList.IsEnabled = (group == bihinGroup.bihin || group == bihinGroup.gaikou);

            //備品のみクラスIDボックスが使用可能
            this.CB_ClassIdList.IsEnabled = (group == bihinGroup.bihin);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A name is required before any file or database work is done.
            if (string.IsNullOrWhiteSpace(this.TB_BihinName.Text))
            {
                MessageBox.Show("備品名を入力して下さい。");
                return;
            }

            string path = this.getFolderPath();

            // The typed name is used verbatim as the file name, so Desk becomes Desk.fig.
            string fileName = this.TB_BihinName.Text + ".fig";

            // オリジナルと同名ならエラー
            if (Path.GetFileNameWithoutExtension(this.ViewModel.BihinList.Bihin_name) == Path.GetFileNameWithoutExtension(fileName))
            {
                // Reached when the typed name equals the record's name, compared with case: record
                // Desk with typed Desk is rejected, while typed desk passes. For a new record the
                // name is empty, and the blank-name check above already rules that case out.
                MessageBox.Show("オリジナルと同名にはできません。備品名を変更してください。", "Information");
                return;
            }

            string fileFullPath = Path.Combine(path, fileName);

            // A new item may not replace any existing file in the additional-items folder.
            if (File.Exists(fileFullPath))
            {
                MessageBox.Show("同名の備品が追加備品内に存在するため、登録できません。", "Information");
                return;
            }

            // Must run before the save, because the database call writes ViewModel.BihinList as
            // filled here.
            this.SetVMProperties(fileName, false);

            //ファイルに書き込み + DB登録
            if (!this.SaveBihinFileAndDB(fileFullPath, false))
            {
                return;
            }

            this.UpdateLeftControllerList();

            this.DialogResult = true;
            this.Close();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            string path = this.getFolderPath();

            // Built from the record's current name, so the old file can still be located when the
            // user has typed a new name.
            string beforeFullPath = Path.Combine(path, this.ViewModel.BihinList.Bihin_name) + ".fig";

            // A blank name box keeps the current name.
            string fileName = (string.IsNullOrWhiteSpace(this.TB_BihinName.Text) ? this.ViewModel.BihinList.Bihin_name : this.TB_BihinName.Text) + ".fig";

            string fileFullPath = Path.Combine(path, fileName);
            // The comparison ignores case, so renaming Desk to desk does not count as a rename. In
            // that case the file is rewritten in place, with no existence check and no deletion of
            // the old path.
            bool isRename = !string.Equals(beforeFullPath, fileFullPath, StringComparison.OrdinalIgnoreCase);

            // A new name must not be another added item's, as in SaveButton_Click.
            if (isRename && File.Exists(fileFullPath))
            {
                MessageBox.Show("同名の備品が追加備品内に存在するため、登録できません。", "Information");
                return;
            }

            // Even on update this replaces the record's group, flags, anchor, class, name, path,
            // display order and size.
            this.SetVMProperties(fileName, true);

            //ファイルに書き込み + 更新
            if (!this.SaveBihinFileAndDB(fileFullPath, true))
            {
                return;
            }

            //変更前ファイルを削除
            // The old file is removed only after the record points to the new one, so renaming
            // leaves no stale .fig file behind and a failed update loses no file.
            if (isRename && File.Exists(beforeFullPath))
            {
                File.Delete(beforeFullPath);
            }

            this.UpdateLeftControllerList();

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 備品保存ディレクトリパス取得
        /// </summary>
        /// <returns></returns>
        private string getFolderPath()
        {
            // Every item saved or updated by this dialog goes into this one folder, which is
            // created on first use.
            string path = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN);
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Copies the dialog's choices into ViewModel.BihinList; isUpdate is not read. Group_id
        /// becomes 0 when no group is selected. Path joins the folder name and the file name with a
        /// backslash; Path.Combine called with one argument returns it unchanged. Disp_code is one
        /// past the largest Disp_code in the chosen group, and on update that includes the record's
        /// own entry: codes 3 and 7 give 8, and an empty group gives 1. Width and Height are
        /// truncated to int.
        /// </summary>
        private void SetVMProperties(string fileName, bool isUpdate)
        {
            //グループID
            this.ViewModel.BihinList.Group_id = (this.ViewModel.SelectBihinGroup == null) ? 0 : this.ViewModel.SelectBihinGroup.Group_id;

            //外構・方位・階段
            switch (this.ViewModel.SelectedBihinType.GroupCode)
            {
                // Exactly one of the three flags is set, or none for 備品, which matches how
                // Initialize reads the type back.
                case bihinGroup.gaikou:
                    this.ViewModel.BihinList.Gaikou = 1;
                    this.ViewModel.BihinList.Houi = 0;
                    this.ViewModel.BihinList.Kaidan = 0;
                    break;

                case bihinGroup.houi:
                    this.ViewModel.BihinList.Gaikou = 0;
                    this.ViewModel.BihinList.Houi = 1;
                    this.ViewModel.BihinList.Kaidan = 0;
                    break;

                case bihinGroup.kaidan:
                    this.ViewModel.BihinList.Gaikou = 0;
                    this.ViewModel.BihinList.Houi = 0;
                    this.ViewModel.BihinList.Kaidan = 1;
                    break;

                default:
                    this.ViewModel.BihinList.Gaikou = 0;
                    this.ViewModel.BihinList.Houi = 0;
                    this.ViewModel.BihinList.Kaidan = 0;
                    break;
            }

            //initアンカー
            this.ViewModel.BihinList.Init_anchor = (int)this.ViewModel.PosType;

            //Class_id
            this.ViewModel.BihinList.Class_id = this.ViewModel.ClassID;

            //備品名
            this.ViewModel.BihinList.Bihin_name = Path.GetFileNameWithoutExtension(fileName);

            //パス
            this.ViewModel.BihinList.Path = Path.Combine(CommonConst.FOLDER_NAME_ADDITIONAL_BIHIN + "\\" + fileName);

            //表示順
            this.ViewModel.BihinList.Disp_code = Instance.UserBihinList.Where(x => x.Group_id == this.ViewModel.BihinList.Group_id).Select(x => x.Disp_code).DefaultIfEmpty(0).Max() + 1;

            //Width
            this.ViewModel.BihinList.Width = (int)this.ViewModel.cadbihin.Width;

            //Height
            this.ViewModel.BihinList.Height = (int)this.ViewModel.cadbihin.Height;
        }

        /// <summary>
        /// 左のペインのリストを更新する
        /// </summary>
        private void UpdateLeftControllerList()
        {
            // All four panels are reloaded because an update can change the item's type, and so
            // which panel lists it.
            BihinUserControl.Instance.SetBihinList(true);
            GaikouUserControl.Instance.SetGaikouList(true);
            HouiUserControl.Instance.SetHouiList(true);
            KaidanUserControl.Instance.SetKaidanList(true);
        }

        /// <summary>
        /// 外構・備品をファイルに書き出し
        /// </summary>
        /// <returns></returns>
        private bool SaveBihinFileAndDB(string fullPath, bool isUpdate)
        {
            // すでに存在してたら消す
            if (File.Exists(fullPath))
            {
                // Any file already at this path is replaced; on an update without a rename, that
                // is the item's own file.
                File.Delete(fullPath);
            }

            //ファイルに書き込み
            using (StreamWriter sw = new StreamWriter(fullPath, false, new System.Text.UTF8Encoding(false)))
            {
                // The figure is written as XML in UTF-8 without a byte order mark. Serializer and
                // I/O exceptions are not caught here and propagate out of the click handler.
                var xs = new XmlSerializer(typeof(CadFigure));
                xs.Serialize(sw, this.cadFig);
            }

            //DBに書き込み
            bool isSuccess;
            if (isUpdate)
            {
                // Update is used when the record came from the existing list; UpdateButton_Click
                // passes true.
                isSuccess = DBAccess.UpdateBihinList(DBAccess.GetUserConnectionString(), this.ViewModel.BihinList);
            }
            else
            {
                isSuccess = DBAccess.InsertBihinList(DBAccess.GetUserConnectionString(), this.ViewModel.BihinList);
            }

            // When the database call reports failure, the new .fig file remains on disk and the
            // caller returns without closing the dialog. On success the cached list is reread, so
            // later lookups by path see the change.
            if (isSuccess)
            {
                Instance.UserBihinList = DBAccess.SelectBihinList(DBAccess.GetUserConnectionString());
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// State for the dialog's controls. The notifying setters skip an unchanged value, and for the
    /// List properties that test is by reference, so assigning a new list with equal contents still
    /// raises a notification.
    /// </summary>
    public class SaveBihinViewModel : ViewModelBase
    {
        private BihinList bihinList;

        private bool isOriginal;

        private List<BihinType> listBihinType;


		private List<BihinGroupList> listBihinGroup;

		/// <summary>
		/// Starts at the simple class, the same value SetView forces for every type other than 備品.
		/// </summary>
		private int classID = BihinGroupTypeExtentions.BihinClassID["シンプル"];

        /// <summary>
        /// Written by RadioButton_Click and stored as the record's Init_anchor on save.
        /// </summary>
        private CadElement.PosType posType;

        /// <summary>
        /// Pairs the Japanese label shown in the type box with its enum value; Initialize selects
        /// entries by TypeName.
        /// </summary>
        public class BihinType
        {
            public BihinType(string name, bihinGroup code) 
            {
                this.TypeName = name;
                this.GroupCode = code;
            }

            public string TypeName { get; set; }

            public bihinGroup GroupCode { get; set; }
        }

        public CadBihin cadbihin { get; set; }

        public BihinList BihinList
        {
            get
            {
                return this.bihinList;
            }
            set
            {
                if (value == this.bihinList)
                {
                    return;
                }
                this.bihinList = value;
                this.RaisePropertyChanged("BihinList");
            }
        }

        public bool IsOriginal
        {
            get
            {
                return this.isOriginal;
            }
            set
            {
                if (value == this.isOriginal)
                {
                    return;
                }
                this.isOriginal = value;
                this.RaisePropertyChanged("IsOriginal");
            }
        }

        public List<BihinType> ListBihinType
        {
            get
            {
                return this.listBihinType;
            }
            set
            {
                if (value == this.listBihinType)
                {
                    return;
                }
                this.listBihinType = value;
                this.RaisePropertyChanged("ListBihinType");
            }
        }

        /// <summary>
        /// Plain auto-property: assigning it from code raises no change notification;
        /// SetVMProperties reads its GroupCode.
        /// </summary>
        public BihinType SelectedBihinType { get; set; }

        public List<BihinGroupList> ListBihinGroup
        {
			get
			{
				return this.listBihinGroup;
			}
			set
			{
				if (value == this.listBihinGroup)
				{
					return;
				}
				this.listBihinGroup = value;
				this.RaisePropertyChanged("ListBihinGroup");
			}
		}
		/// <summary>
		/// Plain auto-property without notification; SetVMProperties takes Group_id from it, or 0
		/// when it is null.
		/// </summary>
		public BihinGroupList SelectBihinGroup { get; set; }

		public int ClassID
		{
			get
			{
				return this.classID;
			}
			set
			{
				if (value == this.classID)
				{
					return;
				}
				this.classID = value;
				this.RaisePropertyChanged("ClassID");
			}
		}

        public CadElement.PosType PosType
        {
            get
            {
                return this.posType;
            }
            set
            {
                if (value == this.posType)
                {
                    return;
                }

                this.posType = value;
                this.RaisePropertyChanged("PosType");
            }
        }
    }
}

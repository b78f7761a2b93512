/*
 * Keeps the tategu panel's filter (kind and panel count), the display checkboxes and the chosen
 * tategu, and builds the filtered list from the settings cache. Initialize reloads the group list
 * and clears the list, the selection and CadTategu. Changing TateguType or NumOfPlate does not
 * refilter by itself, because those setters only notify; the list changes only when SetTategu
 * runs. PlateCount reads the count out of a name so entries can be matched against NumOfPlate.
 */
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;
using System.Collections.Generic;
using System.Linq;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 建具パネルの状態（種類、枚数、付属の表示、選ばれた建具）
    /// </summary>
    public class TateguUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 枚数の数字（建具名の「○枚」）
        /// </summary>
        private const string PLATE_NUMBERS = "一二三四五六七八九";

        /// <summary>
        /// 絞り込んだ建具の一覧
        /// </summary>
        private IList<TateguList> tateguLists = new List<TateguList>();

        /// <summary>
        /// 建具グループの一覧（TateguGroupTypeの順）
        /// </summary>
        private IList<TateguGroupList> tateguGroupLists = new List<TateguGroupList>();

        /// <summary>
        /// 選ばれた建具
        /// </summary>
        private TateguList selectedTateguList;

        /// <summary>
        /// 建具の種類
        /// </summary>
        private TateguGroupType tateguType = TateguGroupType.Hikitigai;

        /// <summary>
        /// 枚数（0は全て）
        /// </summary>
        private int numOfPlate = 2;

        private bool isCheckedAmado;
        private bool isCheckedKousi;
        private bool isCheckedWall = true;
        private bool isCheckedCenter;
        private bool isCheckedDashLine;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Groups come sorted by Group_id, and a missing cached list gives an empty one, so
            // this property is never left null here.
            TateguGroupLists = SettingsStorage.Instance.UserTateguGroupList?.OrderBy(x => x.Group_id).ToList() ?? new List<TateguGroupList>();
            TateguLists = new List<TateguList>();
            // Clearing the list and the selection together leaves no selected entry that is absent
            // from the now empty list.
            SelectedTateguList = null;
            CadTategu = null;
        }

        /// <summary>
        /// 種類と枚数で建具一覧を絞り込む。名前に枚数の無い建具はどの枚数でも出す。
        /// </summary>
        public void SetTategu()
        {
            IEnumerable<TateguList> all = SettingsStorage.Instance.UserTateguList ?? new List<TateguList>();
            // An entry passes when its group matches the kind and its count fits: NumOfPlate 0
            // accepts every count, a name with no count is always kept, otherwise the counts must
            // be equal, e.g. with NumOfPlate 2 a name counting 3 is dropped and one counting 2 is
            // kept.
            TateguLists = all.Where(x => x.Group_id == (int)TateguType)
                .Where(x => NumOfPlate == 0 || PlateCount(x.Tategu_name) == 0 || PlateCount(x.Tategu_name) == NumOfPlate)
                .ToList();
        }

        /// <summary>
        /// 建具名の「○枚」から枚数を返す。無ければ0
        /// </summary>
        public static int PlateCount(string name)
        {
            // A null name gives -1 here, which falls into the return of 0 below.
            int i = name?.IndexOf('枚') ?? -1;
            // i < 1 also covers the mark at position 0, where no character can precede it.
            if (i < 1)
            {
                return 0;
            }
            // The character before the mark is looked up in PLATE_NUMBERS, so position p gives
            // count p+1, e.g. the third character gives 3; a character not in the string gives
            // IndexOf -1, so the result is 0, the same as no count.
            return PLATE_NUMBERS.IndexOf(name[i - 1]) + 1;
        }

        public IList<TateguList> TateguLists
        {
            get { return tateguLists; }
            set
            {
                tateguLists = value;
                RaisePropertyChanged();
            }
        }

        public IList<TateguGroupList> TateguGroupLists
        {
            get { return tateguGroupLists; }
            // Unlike the other list properties, this setter raises no change notification.
            set { tateguGroupLists = value; }
        }

        public TateguList SelectedTateguList
        {
            get { return selectedTateguList; }
            set
            {
                if (selectedTateguList == value) return;
                selectedTateguList = value;
                RaisePropertyChanged();
            }
        }

        public TateguGroupType TateguType
        {
            get { return tateguType; }
            set
            {
                if (tateguType == value) return;
                tateguType = value;
                RaisePropertyChanged();
            }
        }

        public int NumOfPlate
        {
            get { return numOfPlate; }
            set
            {
                if (numOfPlate == value) return;
                numOfPlate = value;
                RaisePropertyChanged();
            }
        }

        public bool IsCheckedAmado
        {
            get { return isCheckedAmado; }
            set
            {
                if (isCheckedAmado == value) return;
                isCheckedAmado = value;
                RaisePropertyChanged();
            }
        }

        public bool IsCheckedKousi
        {
            get { return isCheckedKousi; }
            set
            {
                if (isCheckedKousi == value) return;
                isCheckedKousi = value;
                RaisePropertyChanged();
            }
        }

        public bool IsCheckedWall
        {
            get { return isCheckedWall; }
            set
            {
                if (isCheckedWall == value) return;
                isCheckedWall = value;
                RaisePropertyChanged();
            }
        }

        public bool IsCheckedCenter
        {
            get { return isCheckedCenter; }
            set
            {
                if (isCheckedCenter == value) return;
                isCheckedCenter = value;
                RaisePropertyChanged();
            }
        }

        public bool IsCheckedDashLine
        {
            get { return isCheckedDashLine; }
            set
            {
                if (isCheckedDashLine == value) return;
                isCheckedDashLine = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 図面で選ばれている建具
        /// </summary>
        public CadTategu CadTategu { get; set; }
    }
}

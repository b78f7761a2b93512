/*
 * Maps the bihin_list table to a class for LINQ to SQL, one instance per equipment item. Each
 * Column attribute points Storage at a private field, so the DataContext reads and writes the
 * fields directly and does not go through the property accessors. Conversion fills Seq,
 * Bihin_name, Path, Group_id, Favorite, Disp_code and Visibility when it seeds the table from the
 * equipment folders.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 備品情報
    /// </summary>
    [Table(Name = "bihin_list")]
    public class BihinList
    {
        private int seq;
        private string bihin_name;
        private string path;
        private int group_id;
        private int favorite;
        private int disp_code;
        private byte visibility;
        private byte gaikou;
        private byte houi;
        private byte kaidan;
        private int init_anchor;
        private int class_id;
        private int width;
        private int height;

        /// <summary>
        /// 2018.11.06 テーブルに情報を追加「gaikou」
        /// 2018.11.06 テーブルに情報を追加「houi」
        /// 2018.11.06 テーブルに情報を追加「kaidan」
        /// </summary>
        public BihinList()
		{
		}

        /// <summary>
        /// The primary key; Conversion numbers it from 1 across all groups in one run, so it does
        /// not restart at each group.
        /// </summary>
        [Column(IsPrimaryKey = true, Storage = "seq", Name = "seq")]
        public int Seq { get => seq; set => seq = value; }


        [Column(Storage = "bihin_name", Name = "bihin_name")]
        public string Bihin_name { get => bihin_name; set => bihin_name = value; }


        /// <summary>
        /// Holds a path relative to the data directory, such as 備品\&lt;group&gt;\&lt;name&gt;.esp,
        /// with the extension kept.
        /// </summary>
        [Column(Storage = "path", Name = "path")]
        public string Path { get => path; set => path = value; }


        /// <summary>
        /// Refers to BihinGroupList.Group_id, which Conversion assigns before it inserts either
        /// table.
        /// </summary>
        [Column(Storage = "group_id", Name = "group_id")]
        public int Group_id { get => group_id; set => group_id = value; }


        [Column(Storage = "favorite", Name = "favorite")]
        public int Favorite { get => favorite; set => favorite = value; }


        /// <summary>
        /// The 1-based position of the file within its group, in sorted file order.
        /// </summary>
        [Column(Storage = "disp_code", Name = "disp_code")]
        public int Disp_code { get => disp_code; set => disp_code = value; }

        /// <summary>
        /// Conversion sets 0 only for items in the 汎用・その他 group whose name does not start with G,
        /// and 1 for every other item.
        /// </summary>
        [Column(Storage = "visibility", Name = "visibility")]
        public byte Visibility { get => visibility; set => visibility = value; }

        [Column(Storage = "gaikou", Name = "gaikou")]
        public byte Gaikou { get => gaikou; set => gaikou = value; }
        [Column(Storage = "houi", Name = "houi")]
        public byte Houi { get => houi; set => houi = value; }
        [Column(Storage = "kaidan", Name = "kaidan")]
        public byte Kaidan { get => kaidan; set => kaidan = value; }

        /// <summary>
        /// 2019.10.29. 変更情報を追加 初期アンカー
        /// 値 0：無し、1：北端、2：東端、3：南端、4：西端
        /// </summary>
        [Column(Storage = "init_anchor", Name = "init_anchor")]
        public int Init_anchor { get => init_anchor; set => init_anchor = value; }

        /// <summary>
        /// 2019.10.29. 変更情報を追加 クラス
        /// 値 0：無し、1：ドア、2：窓、3：破風（ハフ）、4：時計、5：モミジ
        /// </summary>
        [Column(Storage = "class_id", Name = "class_id")]
        public int Class_id { get => class_id; set => class_id = value; }

        /// <summary>
        /// 2019.10.29 変更情報を追加 横（W）
        /// </summary>
        [Column(Storage = "width", Name = "width")]
        public int Width { get => width; set => width = value; }


        /// <summary>
        /// 2019.10.29 変更情報を追加 縦(H)
        /// </summary>
        [Column(Storage = "height", Name = "height")]
        public int Height { get => height; set => height = value; }
    }
}

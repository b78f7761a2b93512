/*
 * Maps one row of bihin_group_list for LINQ to SQL. Each Column attribute names the private field
 * in Storage, so the mapper fills fields directly and skips the setters.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 備品グループ
    /// </summary>
    [Table(Name = "bihin_group_list")]
    public class BihinGroupList
    {
        private int group_id;
        private string group_name;
        private int disp_code;
        private byte gaikou;
        private int tab_code;

        public BihinGroupList()
        {
        }

        /// <summary>
        /// group_id is the only primary key column, so each row must have a distinct value for
        /// change tracking to tell rows apart.
        /// </summary>
        [Column(IsPrimaryKey = true, Storage = "group_id", Name = "group_id")]
        public int Group_id { get => group_id; set => group_id = value; }

        [Column(Storage = "group_name", Name = "group_name")]
        public string Group_name { get => group_name; set => group_name = value; }

        [Column(Storage = "disp_code", Name = "disp_code")]
        public int Disp_code { get => disp_code; set => disp_code = value; }

        /// <summary>
        /// Held as a byte, so this column's values must fit 0 to 255.
        /// </summary>
        [Column(Storage = "gaikou", Name = "gaikou")]
        public byte Gaikou { get => gaikou; set => gaikou = value; }

        [Column(Storage = "tab_code", Name = "tab_code")]
        public int Tab_code { get => tab_code; set => tab_code = value; }
    }
}

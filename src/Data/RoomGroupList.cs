/*
 * Maps one room_group_list row: group_id as sole primary key, plus a name and an integer display
 * code. LINQ to SQL fills the fields named in Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 部屋グループ
    /// </summary>
    [Table(Name = "room_group_list")]
    public class RoomGroupList
    {
        private int group_id;
        private string group_name;
        private int disp_code;

        public RoomGroupList()
        {
        }

        /// <summary>
        /// group_id is also held by each RoomList row, so changing a value here leaves those rows
        /// pointing at the old id.
        /// </summary>
        [Column(IsPrimaryKey = true, Storage = "group_id", Name = "group_id")]
        public int Group_id { get => group_id; set => group_id = value; }

        [Column(Storage = "group_name", Name = "group_name")]
        public string Group_name { get => group_name; set => group_name = value; }

        [Column(Storage = "disp_code", Name = "disp_code")]
        public int Disp_code { get => disp_code; set => disp_code = value; }
    }
}

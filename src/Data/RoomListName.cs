using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 部屋スタイル名
    /// </summary>
    [Table(Name = "room_list_name")]
    public class RoomListName
    {
        private int list_seq;
        private string list_name;
        private int disp_code;
        private int base_seq;

        public RoomListName()
        {
        }

        /// <summary>
        /// list_seq is the only primary key, and base_seq is a plain integer column beside it that
        /// the mapper does not check.
        /// </summary>
        [Column(IsPrimaryKey = true, Storage = "list_seq", Name = "list_seq")]
        public int List_seq { get => list_seq; set => list_seq = value; }

        [Column(Storage = "list_name", Name = "list_name")]
        public string List_name { get => list_name; set => list_name = value; }

        [Column(Storage = "disp_code", Name = "disp_code")]
        public int Disp_code { get => disp_code; set => disp_code = value; }

        [Column(Storage = "base_seq", Name = "base_seq")]
        public int Base_seq { get => base_seq; set => base_seq = value; }
    }
}

/*
 * Maps one room_list row for LINQ to SQL, with the key split over seq and sub_seq. Clone gives a
 * field-for-field copy that callers can change without touching the mapped original. The mapper
 * fills the private fields named in Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 部屋情報
    /// </summary>
    [Table(Name = "room_list")]
    public class RoomList
    {
        private int seq;
        private int sub_seq;
        private int group_id;
        private string room_name;
        private string room_disp_name;
        private int size_disp;
        private uint color;
        private uint floor_color;
        private int floor_style;
        private int wall;
        private int texture;
        private string image_path;
        private int favorite;
        private int disp_code;

        public RoomList()
        {
        }

        /// <summary>
        /// 同じ値を持つ別の部屋情報
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field. All are ints, uints or strings, and strings
            // cannot be changed in place, so setting any property on the copy never alters the
            // original. The copy is typed object and must be cast back to RoomList.
            return MemberwiseClone();
        }

        /// <summary>
        /// seq and sub_seq are both marked primary key, so only the pair must be unique. Two rows
        /// may share seq if their sub_seq differs, for example 3/0 and 3/1.
        /// </summary>
        [Column(IsPrimaryKey = true, Storage = "seq", Name = "seq")]
        public int Seq { get => seq; set => seq = value; }

        [Column(IsPrimaryKey = true, Storage = "sub_seq", Name = "sub_seq")]
        public int Sub_seq { get => sub_seq; set => sub_seq = value; }

        [Column(Storage = "group_id", Name = "group_id")]
        public int Group_id { get => group_id; set => group_id = value; }

        [Column(Storage = "room_name", Name = "room_name")]
        public string Room_name { get => room_name; set => room_name = value; }

        [Column(Storage = "room_disp_name", Name = "room_disp_name")]
        public string Room_disp_name { get => room_disp_name; set => room_disp_name = value; }

        [Column(Storage = "size_disp", Name = "size_disp")]
        public int Size_disp { get => size_disp; set => size_disp = value; }

        /// <summary>
        /// Both colour columns are uint, so they hold 0 to 4294967295 and are never negative.
        /// </summary>
        [Column(Storage = "color", Name = "color")]
        public uint Color { get => color; set => color = value; }

        [Column(Storage = "floor_color", Name = "floor_color")]
        public uint Floor_color { get => floor_color; set => floor_color = value; }

        [Column(Storage = "floor_style", Name = "floor_style")]
        public int Floor_style { get => floor_style; set => floor_style = value; }

        [Column(Storage = "wall", Name = "wall")]
        public int Wall { get => wall; set => wall = value; }

        [Column(Storage = "texture", Name = "texture")]
        public int Texture { get => texture; set => texture = value; }

        [Column(Storage = "image_path", Name = "image_path")]
        public string Image_path { get => image_path; set => image_path = value; }

        [Column(Storage = "favorite", Name = "favorite")]
        public int Favorite { get => favorite; set => favorite = value; }

        [Column(Storage = "disp_code", Name = "disp_code")]
        public int Disp_code { get => disp_code; set => disp_code = value; }
    }
}

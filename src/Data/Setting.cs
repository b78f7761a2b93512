/*
 * Maps one setting row for LINQ to SQL. It is keyed by id and holds drawing defaults: room and
 * free-text fonts and labels, grid colours, and guide, dimension and snap options, plus cloud
 * account columns. Every property just reads and writes its private field. The mapper fills those
 * fields through Storage, so a setter that gained logic would not run on load.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 設定情報
    /// </summary>
    [Table(Name = "setting")]
    public class Setting
    {
        /// <summary>
        /// id is the sole primary key, so two rows with the same id cannot both be tracked.
        /// </summary>
        private int id;
        private int available;
        private int room_list_seq;
        private int room_pitch;
        private int room_floor_style;
        private int room_floor_pattern;
        private int room_tatami;
        private int room_unit;
        private int room_name_size;
        private string room_kabe_color;
        /// <summary>
        /// Room label font: name, style, size, underline and colour. Only the name and colour are
        /// strings; the style, size and underline are ints.
        /// </summary>
        private string room_font_name;
        private int room_font_style;
        private int room_font_size;
        /// <summary>
        /// Underline is an int, not a bool, so its column may hold any integer and the code here
        /// sets no range.
        /// </summary>
        private int room_font_underline;
        private string room_font_forecolor;
        /// <summary>
        /// Room label and frame are ints next to a string label colour, in the same layout as the
        /// string_label group below.
        /// </summary>
        private int room_label;
        private int room_label_frame;
        private string room_label_color;
        /// <summary>
        /// The free-text font group repeats the room font group column for column, with the string_
        /// prefix in place of room_.
        /// </summary>
        private string string_font_name;
        private int string_font_style;
        private int string_font_size;
        private int string_font_underline;
        private string string_font_forecolor;
        private int string_label;
        private int string_label_frame;
        private string string_label_color;
        /// <summary>
        /// All four grid colours are strings, so their format is up to whoever parses them. Nothing
        /// here checks it.
        /// </summary>
        private string grid_line_color;
        private string grid_parting_line_color;
        private string grid_background_color;
        private string grid_center_color;
        /// <summary>
        /// The column keeps the spelling use_guidline, and the Storage and Name values must match
        /// it exactly or the mapping fails.
        /// </summary>
        private int use_guidline;
        private int kaidan_arrow;
        /// <summary>
        /// Dimension pattern and visibility are separate ints, so each can be set without the
        /// other.
        /// </summary>
        private int sunpou_pattern;
        private int sunpou_visible;
        private int auto_snap_relative;
        private int auto_grad_style;
        /// <summary>
        /// Both keys are stored as plain string columns. Their values come from the database as
        /// read, with no processing in this class.
        /// </summary>
        private string aws_access_key;
        private string aws_secret_key;
        /// <summary>
        /// aws_cmk_key is another string column, mapped the same way as the two keys above.
        /// </summary>
        private string aws_cmk_key;
        /// <summary>
        /// These two cloud options are bytes (0 to 255), unlike the int flags elsewhere in this
        /// class. A value written back must fit that range.
        /// </summary>
        private byte aws_use_cloud;
        private byte aws_auto_update;
        /// <summary>
        /// User name and path part are free strings that the mapper loads unchanged.
        /// </summary>
        private string aws_user_name;
        private string aws_path_part;

        /// <summary>
        /// The empty constructor lets LINQ to SQL build an instance before it fills the fields.
        /// </summary>
        public Setting()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "id", Name = "id")]
        public int Id { get => id; set => id = value; }

        /// <summary>
        /// available is an int, so its values are not limited to a yes or no pair by this class.
        /// </summary>
        [Column(Storage = "available", Name = "available")]
        public int Available { get => available; set => available = value; }

        [Column(Storage = "room_list_seq", Name = "room_list_seq")]
        public int Room_list_seq { get => room_list_seq; set => room_list_seq = value; }

        [Column(Storage = "room_pitch", Name = "room_pitch")]
        public int Room_pitch { get => room_pitch; set => room_pitch = value; }

        [Column(Storage = "room_floor_style", Name = "room_floor_style")]
        public int Room_floor_style { get => room_floor_style; set => room_floor_style = value; }

        [Column(Storage = "room_floor_pattern", Name = "room_floor_pattern")]
        public int Room_floor_pattern { get => room_floor_pattern; set => room_floor_pattern = value; }

        [Column(Storage = "room_tatami", Name = "room_tatami")]
        public int Room_tatami { get => room_tatami; set => room_tatami = value; }

        [Column(Storage = "room_unit", Name = "room_unit")]
        public int Room_unit { get => room_unit; set => room_unit = value; }

        [Column(Storage = "room_name_size", Name = "room_name_size")]
        public int Room_name_size { get => room_name_size; set => room_name_size = value; }

        /// <summary>
        /// room_kabe_color is a string colour like the grid colours, while RoomList stores its
        /// colours as uint.
        /// </summary>
        [Column(Storage = "room_kabe_color", Name = "room_kabe_color")]
        public string Room_kabe_color { get => room_kabe_color; set => room_kabe_color = value; }

        [Column(Storage = "room_font_name", Name = "room_font_name")]
        public string Room_font_name { get => room_font_name; set => room_font_name = value; }

        [Column(Storage = "room_font_style", Name = "room_font_style")]
        public int Room_font_style { get => room_font_style; set => room_font_style = value; }

        [Column(Storage = "room_font_size", Name = "room_font_size")]
        public int Room_font_size { get => room_font_size; set => room_font_size = value; }

        [Column(Storage = "room_font_underline", Name = "room_font_underline")]
        public int Room_font_underline { get => room_font_underline; set => room_font_underline = value; }

        [Column(Storage = "room_font_forecolor", Name = "room_font_forecolor")]
        public string Room_font_forecolor { get => room_font_forecolor; set => room_font_forecolor = value; }

        [Column(Storage = "room_label", Name = "room_label")]
        public int Room_label { get => room_label; set => room_label = value; }

        [Column(Storage = "room_label_frame", Name = "room_label_frame")]
        public int Room_label_frame { get => room_label_frame; set => room_label_frame = value; }

        [Column(Storage = "room_label_color", Name = "room_label_color")]
        public string Room_label_color { get => room_label_color; set => room_label_color = value; }

        [Column(Storage = "string_font_name", Name = "string_font_name")]
        public string String_font_name { get => string_font_name; set => string_font_name = value; }

        [Column(Storage = "string_font_style", Name = "string_font_style")]
        public int String_font_style { get => string_font_style; set => string_font_style = value; }

        [Column(Storage = "string_font_size", Name = "string_font_size")]
        public int String_font_size { get => string_font_size; set => string_font_size = value; }

        [Column(Storage = "string_font_underline", Name = "string_font_underline")]
        public int String_font_underline { get => string_font_underline; set => string_font_underline = value; }

        [Column(Storage = "string_font_forecolor", Name = "string_font_forecolor")]
        public string String_font_forecolor { get => string_font_forecolor; set => string_font_forecolor = value; }

        [Column(Storage = "string_label", Name = "string_label")]
        public int String_label { get => string_label; set => string_label = value; }

        [Column(Storage = "string_label_frame", Name = "string_label_frame")]
        public int String_label_frame { get => string_label_frame; set => string_label_frame = value; }

        [Column(Storage = "string_label_color", Name = "string_label_color")]
        public string String_label_color { get => string_label_color; set => string_label_color = value; }

        [Column(Storage = "grid_line_color", Name = "grid_line_color")]
        public string Grid_line_color { get => grid_line_color; set => grid_line_color = value; }

        [Column(Storage = "grid_parting_line_color", Name = "grid_parting_line_color")]
        public string Grid_parting_line_color { get => grid_parting_line_color; set => grid_parting_line_color = value; }

        [Column(Storage = "grid_background_color", Name = "grid_background_color")]
        public string Grid_background_color { get => grid_background_color; set => grid_background_color = value; }

        [Column(Storage = "grid_center_color", Name = "grid_center_color")]
        public string Grid_center_color { get => grid_center_color; set => grid_center_color = value; }

        /// <summary>
        /// Each property name matches its column name apart from the first letter, so the Name
        /// value is what ties it to the table.
        /// </summary>
        [Column(Storage = "use_guidline", Name = "use_guidline")]
        public int Use_guidline { get => use_guidline; set => use_guidline = value; }

        [Column(Storage = "kaidan_arrow", Name = "kaidan_arrow")]
        public int Kaidan_arrow { get => kaidan_arrow; set => kaidan_arrow = value; }

        [Column(Storage = "sunpou_pattern", Name = "sunpou_pattern")]
        public int Sunpou_pattern { get => sunpou_pattern; set => sunpou_pattern = value; }

        [Column(Storage = "sunpou_visible", Name = "sunpou_visible")]
        public int Sunpou_visible { get => sunpou_visible; set => sunpou_visible = value; }

        [Column(Storage = "auto_snap_relative", Name = "auto_snap_relative")]
        public int Auto_snap_relative { get => auto_snap_relative; set => auto_snap_relative = value; }

        [Column(Storage = "auto_grad_style", Name = "auto_grad_style")]
        public int Auto_grad_style { get => auto_grad_style; set => auto_grad_style = value; }

        [Column(Storage = "aws_access_key", Name = "aws_access_key")]
        public string Aws_access_key { get => aws_access_key; set => aws_access_key = value; }

        [Column(Storage = "aws_secret_key", Name = "aws_secret_key")]
        public string Aws_secret_key { get => aws_secret_key; set => aws_secret_key = value; }

        [Column(Storage = "aws_cmk_key", Name = "aws_cmk_key")]
        public string Aws_cmk_key { get => aws_cmk_key; set => aws_cmk_key = value; }

        /// <summary>
        /// Writing a value above 255 does not compile here without a cast, because the property
        /// type is byte.
        /// </summary>
        [Column(Storage = "aws_use_cloud", Name = "aws_use_cloud")]
        public byte Aws_use_cloud { get => aws_use_cloud; set => aws_use_cloud = value; }

        [Column(Storage = "aws_auto_update", Name = "aws_auto_update")]
        public byte Aws_auto_update { get => aws_auto_update; set => aws_auto_update = value; }

        [Column(Storage = "aws_user_name", Name = "aws_user_name")]
        public string Aws_user_name { get => aws_user_name; set => aws_user_name = value; }

        /// <summary>
        /// aws_path_part is the last mapped column. Any new column needs its own field, Storage and
        /// Name entry in the same pattern.
        /// </summary>
        [Column(Storage = "aws_path_part", Name = "aws_path_part")]
        public string Aws_path_part { get => aws_path_part; set => aws_path_part = value; }
    }
}

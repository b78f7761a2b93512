/*
 * Maps the single-keyed setting_image row for LINQ to SQL. It holds output size, file format,
 * floor and effect options in private fields that the mapper fills through Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 画像出力設定
    /// </summary>
    [Table(Name = "setting_image")]
    public class SettingImage
    {
        private int id;
        /// <summary>
        /// Size is kept as a value plus separate width and height ints, so the three can disagree
        /// and this class does not reconcile them.
        /// </summary>
        private int size_value;
        private int size_width;
        private int size_height;
        private int file_format;
        /// <summary>
        /// Floor pattern and tatami are bytes (0 to 255), while floor and effect styles are ints.
        /// </summary>
        private byte floor_pattern;
        private byte floor_tatami;
        private int floor_style;
        private int effect_style;

        public SettingImage()
        {
        }

        /// <summary>
        /// id is the only primary key column.
        /// </summary>
        [Column(IsPrimaryKey = true, Storage = "id", Name = "id")]
        public int Id { get => id; set => id = value; }

        [Column(Storage = "size_value", Name = "size_value")]
        public int Size_value { get => size_value; set => size_value = value; }

        [Column(Storage = "size_width", Name = "size_width")]
        public int Size_width { get => size_width; set => size_width = value; }

        [Column(Storage = "size_height", Name = "size_height")]
        public int Size_height { get => size_height; set => size_height = value; }

        [Column(Storage = "file_format", Name = "file_format")]
        public int File_format { get => file_format; set => file_format = value; }

        [Column(Storage = "floor_pattern", Name = "floor_pattern")]
        public byte Floor_pattern { get => floor_pattern; set => floor_pattern = value; }

        [Column(Storage = "floor_tatami", Name = "floor_tatami")]
        public byte Floor_tatami { get => floor_tatami; set => floor_tatami = value; }

        [Column(Storage = "floor_style", Name = "floor_style")]
        public int Floor_style { get => floor_style; set => floor_style = value; }

        [Column(Storage = "effect_style", Name = "effect_style")]
        public int Effect_style { get => effect_style; set => effect_style = value; }
    }
}

/*
 * Maps color_pattern_list with only its primary key id, read into the private field named in
 * Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// カラーパターン一覧
    /// </summary>
    [Table(Name = "color_pattern_list")]
    public class ColorPatternList
    {
        private int id;

        public ColorPatternList()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "id", Name = "id")]
        public int Id { get => id; set => id = value; }
    }
}

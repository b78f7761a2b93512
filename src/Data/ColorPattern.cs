/*
 * Maps color_pattern with just its primary key id, filled by LINQ to SQL through the field named
 * in Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// カラーパターン
    /// </summary>
    [Table(Name = "color_pattern")]
    public class ColorPattern
    {
        private int id;

        public ColorPattern()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "id", Name = "id")]
        public int Id { get => id; set => id = value; }
    }
}

/*
 * Maps one floor_list row keyed by seq, with an integer available column. LINQ to SQL writes both
 * private fields named in Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 階情報
    /// </summary>
    [Table(Name = "floor_list")]
    public class FloorList
    {
        private int seq;
        private int available;

        public FloorList()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "seq", Name = "seq")]
        public int Seq { get => seq; set => seq = value; }

        [Column(Storage = "available", Name = "available")]
        public int Available { get => available; set => available = value; }
    }
}

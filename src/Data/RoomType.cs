/*
 * Maps room_type with just its primary key id, filled by LINQ to SQL through the field named in
 * Storage.
 */
using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 部屋種別
    /// </summary>
    [Table(Name = "room_type")]
    public class RoomType
    {
        private int id;

        public RoomType()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "id", Name = "id")]
        public int Id { get => id; set => id = value; }
    }
}

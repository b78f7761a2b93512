using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 建具情報
    /// </summary>
    [Table(Name = "tategu_list")]
    public class TateguList
    {
        /// <summary>
        /// Maps one tategu_list row keyed by seq. Its group_id is a plain int that must match a
        /// TateguGroupList.group_id to belong to a group; this class does not enforce that.
        /// </summary>
        private int seq;
        private int group_id;
        private string tategu_name;

        public TateguList()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "seq", Name = "seq")]
        public int Seq { get => seq; set => seq = value; }

        [Column(Storage = "group_id", Name = "group_id")]
        public int Group_id { get => group_id; set => group_id = value; }

        [Column(Storage = "tategu_name", Name = "tategu_name")]
        public string Tategu_name { get => tategu_name; set => tategu_name = value; }
    }
}

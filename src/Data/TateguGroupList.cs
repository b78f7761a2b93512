using System.Data.Linq.Mapping;
namespace IxbeZo.Data
{

    /// <summary>
    /// 建具グループ
    /// </summary>
    [Table(Name = "tategu_group_list")]
    public class TateguGroupList
    {
        /// <summary>
        /// Maps one tategu_group_list row with a primary key group_id and a name. LINQ to SQL fills
        /// the fields named in Storage.
        /// </summary>
        private int group_id;
        private string group_name;

        public TateguGroupList()
        {
        }

        [Column(IsPrimaryKey = true, Storage = "group_id", Name = "group_id")]
        public int Group_id { get => group_id; set => group_id = value; }

        [Column(Storage = "group_name", Name = "group_name")]
        public string Group_name { get => group_name; set => group_name = value; }
    }
}

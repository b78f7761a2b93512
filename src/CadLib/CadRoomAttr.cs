namespace IxbeZo.CadLib
{
    /// <summary>
    /// 図面から一覧表に展開する部屋の属性. 今は値を持たない.
    /// </summary>
    public class CadRoomAttr
    {
        public CadRoomAttr()
        {
        }
    }
}

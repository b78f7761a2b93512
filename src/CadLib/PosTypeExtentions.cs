/*
 * Mirrors a placement anchor left to right by XOR-ing the right_top bits, and returns unchanged
 * any anchor that contains every center_top bit.
 */
namespace IxbeZo.CadLib
{
    /// <summary>
    /// 配置の基準位置の拡張メソッド
    /// </summary>
    public static class PosTypeExtentions
    {
        /// <summary>
        /// 左右を反転した基準位置(中央の列はそのまま)
        /// </summary>
        public static CadElement.PosType flipH(this CadElement.PosType pt)
        {
            if ((pt & CadElement.PosType.center_top) == CadElement.PosType.center_top) {
                return pt;
            }
            return pt ^ CadElement.PosType.right_top;
        }
    }
}

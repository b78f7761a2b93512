using System;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 背景（下書き）のSVG図面. 画像と同じく左上をlocationに置き、Width x Heightの大きさで表示する
    /// </summary>
    [Serializable]
    public class CadSvg : CadImage
    {
    }
}

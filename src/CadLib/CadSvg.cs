/*
 * Shows a background SVG through the image element's display path: the SVG is rasterized to a
 * bitmap, encoded as PNG in memory and handed to the base image loader.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Svg;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 背景（下書き）のSVG図面. 画像と同じく左上をlocationに置き、Width x Heightの大きさで表示する
    /// </summary>
    [Serializable]
    public class CadSvg : CadImage
    {
        //表示用の画像の幅(ピクセル、高さは縦横比から)
        private const int rasterWidth = 2048;

        //SVGを画像にして、表示用の画像を作る
        protected override ImageSource makeImageSource(Stream stream)
        {
            SvgDocument svg = SvgDocument.Open<SvgDocument>(stream);
            using (System.Drawing.Bitmap bmp = svg.Draw(rasterWidth, 0))
            using (MemoryStream png = new MemoryStream())
            {
                bmp.Save(png, ImageFormat.Png);
                // Rewind so the base reads the PNG from its first byte.
                png.Position = 0;
                return base.makeImageSource(png);
            }
        }
    }
}

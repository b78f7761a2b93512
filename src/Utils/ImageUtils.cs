/*
 * Builds a BitmapImage from a path or pack URI; RelativeOrAbsolute lets the Uri accept either
 * form.
 */
using System;
using System.Windows.Media.Imaging;

namespace IxbeZo.Utils
{
    /// <summary>
    /// 画像ユーティリティ
    /// </summary>
    public class ImageUtils
    {
        /// <summary>
        /// パス(ファイルパスまたはpack URI)から画像を作る.
        /// </summary>
        public static BitmapImage CreateBitmapImage(string path)
        {
            return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
        }
    }
}

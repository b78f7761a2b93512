/*
 * Turns a bound value into something an image element can draw. An ImageSource passes through
 * unchanged, a Uri or a path to an existing file becomes a new BitmapImage, and anything else
 * yields null so nothing is shown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxbeZo.Converter
{
    /// <summary>
    /// 画像・パス・URIを表示用の画像にする。それ以外や見つからないファイルはnull（表示なし）
    /// </summary>
    public class ObjectToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case ImageSource image:
                    return image;
                case Uri uri:
                    return new BitmapImage(uri);
                // File.Exists is false for null or missing paths, so those fall to default. The
                // path is made absolute first because new Uri needs an absolute path, resolved
                // here against the current directory.
                case string path when File.Exists(path):
                    return new BitmapImage(new Uri(Path.GetFullPath(path)));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Bindings must stay one-way, since any write-back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 表示専用
            throw new NotImplementedException();
        }
    }
}

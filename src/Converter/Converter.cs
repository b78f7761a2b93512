/*
 * Two one-way WPF value converters turn a FontFamily into display text, preferring the family's
 * Japanese (ja-jp) name. FontFamilyToNameConverter otherwise falls back to the family's Source.
 * FontFamilyWrapConverter also replaces fonts listed in CommonConst.EXCLUSION_FONT with the user's
 * font setting or CommonConst.DEFAULT_FONT. Both return null for a value that is not a FontFamily,
 * and ConvertBack throws, so bindings must not write back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Printing;
using System;
using System.Windows.Markup;
using System.Globalization;
using IxbeZo.Constants;
using IxbeZo.Data.Storage;
using System.Linq;
using System.Windows.Media;

namespace IxbeZo.Converter
{
    public class FontFamilyToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as FontFamily;
            if (item == null) return null;

            var currentLang = XmlLanguage.GetLanguage("ja-jp");

            // When there is no ja-jp entry, FirstOrDefault yields a default pair whose Value is
            // null, and that null lets ?? fall back to Source.
            return item.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value ?? item.Source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }



    public class FontFamilyWrapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as FontFamily;
            if (item == null) return null;

            var currentLang = XmlLanguage.GetLanguage("ja-jp");

            if (item.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value != null)
            {
                return item.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value;
            }
            else
            {
                // fontが取得できない場合は変換する
                if (CommonConst.EXCLUSION_FONT.Contains(item.ToString()))
                {
                    // A null user font name falls back to DEFAULT_FONT; the culture argument plays
                    // no part in the result.
                    return SettingsStorage.Instance.UserSetting.String_font_name ?? CommonConst.DEFAULT_FONT;
                }
                else
                {
                    return item.Source;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}

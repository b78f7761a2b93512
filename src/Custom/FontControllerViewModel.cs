/*
 * Holds the font settings edited by the font ribbon: family, size, text color, label background,
 * bold, italic, underline, vertical writing, transparency and alignment. Several fields start from
 * the room font entries of the stored user settings. SetDefaultFonts later reloads either the room
 * entries or the string entries. Each notifying setter raises PropertyChanged for bindings. All of
 * them except FontSizeVisibility then pass their property name to fontChangeDelegate when one is
 * set, and those names match the cases in FontController.ApplyFontsToRichText. Clearing the
 * delegate lets a caller fill the model without triggering the callback.
 */
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using IxbeZo.Utils;

namespace IxbeZo.Custom
{
    public class FontControllerViewModel : ViewModelBase
    {
        #region Heya Propaties to View
        /// <summary>
        /// Installed font families, filled by the FontController constructor and searched there by
        /// name.
        /// </summary>
        public IEnumerable<FontFamily> HeyaFontList { get; set; }

        /// <summary>
        /// Starts as a font family built from the stored room font name.
        /// </summary>
        FontFamily heyaFont = new FontFamily(SettingsStorage.Instance.UserSetting.Room_font_name);
        public FontFamily Font
        {
            get
            {
                return heyaFont;
            }
            set
            {
                if (value == heyaFont)
                {
                    return;
                }
                heyaFont = value;
                RaisePropertyChanged("Font");
                fontChangeDelegate?.Invoke("Font");
            }
        }

        /// <summary>
        /// Sizes offered in the size combo box. FontController appends typed sizes and re-sorts the
        /// list. It stays null when the constructor finds no user settings.
        /// </summary>
        public List<double> FontSizeList { set; get; }

        double fontSize = SettingsStorage.Instance.UserSetting.Room_font_size;
        public double FontSize
        {
            get
            {
                return fontSize;
            }
            // Unlike the other setters, this one has no equality check. Every assignment, even of
            // the same value, raises PropertyChanged and calls the delegate, so callers compare
            // first.
            set
            {
                fontSize = value;
                RaisePropertyChanged("FontSize");
                fontChangeDelegate?.Invoke("FontSize");
            }
        }

        bool isVerticalWriting;
        public bool IsVerticalWriting
        {
            get
            {
                return isVerticalWriting;
            }
            set
            {
                // Switching to vertical writing forces underline, bold and italic off through
                // their own setters, and each raises its own notification. This runs even when
                // vertical writing is already on.
                if (value == true)
                {
                    this.WithUnderLine = false;
                    this.IsBold = false;
                    this.IsItalic = false;
                }

                if(value == isVerticalWriting)
                {
                    return;
                }
                isVerticalWriting = value;
                RaisePropertyChanged("IsVerticalWriting");
                fontChangeDelegate?.Invoke("IsVerticalWriting");
            }
        }

        //アンダーライン

        bool withUnderLine = SettingsStorage.Instance.UserSetting.Room_font_underline == 1;
        /// <summary>
        /// Underline starts on only when the stored room setting equals 1.
        /// </summary>
        public bool WithUnderLine
        {
            get
            {
                return withUnderLine;
            }
            set
            {
                if (value == withUnderLine)
                {
                    return;
                }
                withUnderLine = value;
                RaisePropertyChanged("WithUnderLine");
                fontChangeDelegate?.Invoke("WithUnderLine");
            }
        }


        //ボールド 
        bool isBold = CommonUtils.GetFontWeight(SettingsStorage.Instance.UserSetting.Room_font_style) == FontWeights.Bold ? true : false;
        /// <summary>
        /// Starts as bold only when CommonUtils maps the stored room style to FontWeights.Bold.
        /// </summary>
        public bool IsBold
        {
            get
            {
                return isBold;
            }
            set
            {
                if (value == isBold)
                {
                    return;
                }
                isBold = value;
                RaisePropertyChanged("IsBold");
                fontChangeDelegate?.Invoke("IsBold");
            }
        }

        //イタリック
        bool isItalic = CommonUtils.GetFontStyle(SettingsStorage.Instance.UserSetting.Room_font_style) == FontStyles.Italic ? true : false;
        /// <summary>
        /// Starts as italic only when CommonUtils maps the stored room style to FontStyles.Italic.
        /// </summary>
        public bool IsItalic
        {
            get
            {
                return isItalic;
            }
            set
            {
                if (value == isItalic)
                {
                    return;
                }
                isItalic = value;
                RaisePropertyChanged("IsItalic");
                fontChangeDelegate?.Invoke("IsItalic");
            }
        }
        //フォントの色
        SolidColorBrush fontColorBrush = new SolidColorBrush(CommonUtils.GetColor(SettingsStorage.Instance.UserSetting.Room_font_forecolor));
        public SolidColorBrush FontColorBrush
        {
            get
            {
                return fontColorBrush;
            }
            set
            {
                // Compares brush objects, so assigning a different brush of the same color still
                // notifies.
                if (value == fontColorBrush)
                {
                    return;
                }
                fontColorBrush = value;
                RaisePropertyChanged("FontColorBrush");
                fontChangeDelegate?.Invoke("FontColorBrush");
            }
        }
        //部屋名背景色
        SolidColorBrush backColorBrush = new SolidColorBrush(CommonUtils.GetColor(SettingsStorage.Instance.UserSetting.Room_label_color));
        /// <summary>
        /// Changing Color on the existing brush, as FontController does from the CAD text, bypasses
        /// this setter and its notification.
        /// </summary>
        public SolidColorBrush FontBackColorBrush
        {
            get
            {
                return backColorBrush;
            }
            set
            {
                if (value == backColorBrush)
                {
                    return;
                }
                backColorBrush = value;
                RaisePropertyChanged("FontBackColorBrush");
                fontChangeDelegate?.Invoke("FontBackColorBrush");
            }
        }
        /// <summary>
        /// Plain copy of the transparency with no notification or callback. FontController sets it
        /// together with FontTransparency.
        /// </summary>
        public double _FontTransparency { get; set; }


        /// <summary>
        /// Starts at 1, the value a picker ratio of 10 maps to. FontController sets it to the ratio
        /// divided by 10.
        /// </summary>
        double fontTransparency = 1;
        public double FontTransparency
        {
            get
            {
                return fontTransparency;
            }
            set
            {
                if (value == fontTransparency)
                {
                    return;
                }
                fontTransparency = value;
                RaisePropertyChanged("FontTransparency");
                fontChangeDelegate?.Invoke("FontTransparency");
            }
        }


        /// <summary>
        /// Starts at Justify, the same fallback FontController uses when an alignment button is
        /// unchecked.
        /// </summary>
        System.Windows.TextAlignment heyaTextAlignment = System.Windows.TextAlignment.Justify;
        public System.Windows.TextAlignment RTextAlignment
        {
            get
            {
               return heyaTextAlignment;
            }
            set
            {
                if (value == heyaTextAlignment)
                {
                    return;
                }
                heyaTextAlignment = value;
                RaisePropertyChanged("RTextAlignment");
                fontChangeDelegate?.Invoke("RTextAlignment");
            }
        }

        Visibility fontSizeVisibility;
        /// <summary>
        /// Notifies bindings but, unlike the other setters, never calls fontChangeDelegate.
        /// </summary>
        public Visibility FontSizeVisibility
        {
            get
            {
                return fontSizeVisibility;
            }
            set
            {
                if(value == fontSizeVisibility)
                {
                    return;
                }
                fontSizeVisibility = value;
                RaisePropertyChanged("FontSizeVisibility");
            }
        }
        #endregion

        /// <summary>
        /// Receives the name of the changed property, for example "FontSize".
        /// </summary>
        public delegate void FontChangeDelegate(string type);
        public FontChangeDelegate fontChangeDelegate;


        public FontControllerViewModel()
        {
            // Without user settings, FontSizeList is left null.
            if (SettingsStorage.Instance.UserSetting == null) return;

            FontSizeList = new List<double>();
            // Each configured size is cast to double to match the type of FontSize.
            foreach(var size in Constants.CommonConst.FONT_SIZE)
            {
                FontSizeList.Add((double)size);
            }
        }

        #region SetDefalutProperties

        /// <summary>
        /// room only chooses the source and its contents are never read: non-null loads the room
        /// font settings, null loads the string font settings.
        /// </summary>
        public void SetDefaultFonts(Data.RoomList room)
        {
            
            if(room != null)
            {
                // Every assignment goes through its setter, so each changed value notifies and
                // calls fontChangeDelegate when one is set. FontSize does so even when the value
                // is unchanged.
                Font = new FontFamily(SettingsStorage.Instance.UserSetting.Room_font_name);
                FontSize = SettingsStorage.Instance.UserSetting.Room_font_size;
                // The value is false, so the setter leaves underline, bold and italic alone.
                IsVerticalWriting = false; 
                WithUnderLine = SettingsStorage.Instance.UserSetting.Room_font_underline == 1;
                IsBold = CommonUtils.GetFontWeight(SettingsStorage.Instance.UserSetting.Room_font_style) == FontWeights.Bold ? true : false;
                IsItalic = CommonUtils.GetFontStyle(SettingsStorage.Instance.UserSetting.Room_font_style) == FontStyles.Italic ? true : false;
                // New brush objects are created each time, so these setters always see a different
                // reference and notify.
                FontColorBrush = new SolidColorBrush(CommonUtils.GetColor(SettingsStorage.Instance.UserSetting.Room_font_forecolor));
                FontBackColorBrush = new SolidColorBrush(CommonUtils.GetColor(SettingsStorage.Instance.UserSetting.Room_label_color));
                RTextAlignment = TextAlignment.Justify;
                FontSizeVisibility = Visibility.Visible;
            }else
            {
                Font = new FontFamily(SettingsStorage.Instance.UserSetting.String_font_name);
                FontSize = SettingsStorage.Instance.UserSetting.String_font_size;
                IsVerticalWriting = false;
                WithUnderLine = SettingsStorage.Instance.UserSetting.String_font_underline == 1;
                IsBold = CommonUtils.GetFontWeight(SettingsStorage.Instance.UserSetting.String_font_style) == FontWeights.Bold ? true : false;
                IsItalic = CommonUtils.GetFontStyle(SettingsStorage.Instance.UserSetting.String_font_style) == FontStyles.Italic ? true : false;
                FontColorBrush = new SolidColorBrush(CommonUtils.GetColor(SettingsStorage.Instance.UserSetting.String_font_forecolor));
                FontBackColorBrush = new SolidColorBrush(CommonUtils.GetColor(SettingsStorage.Instance.UserSetting.String_label_color));
                RTextAlignment = TextAlignment.Justify;
                FontSizeVisibility = Visibility.Visible;
            }

        }
        #endregion
    }
}

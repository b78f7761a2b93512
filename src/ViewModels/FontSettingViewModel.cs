/*
 * Backs a font-picking dialog. The constructor snapshots the system font families and copies the
 * style table and size list from CommonConst, then selects defaults. SetFont later loads saved
 * values from SettingsStorage, and Type decides whether the room-font or the string-font group of
 * Setting is read, so Type has to be set before SetFont is called. Every setter except
 * SelectedFontStyle skips an equal value and otherwise raises a change notification, so a bound
 * view follows each assignment.
 */
namespace IxbeZo.ViewModels
{
    using IxbeZo.Constants;
    using IxbeZo.Data;
    using IxbeZo.Data.Storage;
    using IxbeZo.Utils;
    using IxbeZo.Views.Info;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    public class FontSettingViewModel : ViewModelBase
    {
        private IEnumerable<FontFamily> fontList;
        private FontFamily selectedFont;
        /// <summary>
        /// The style pairs are keyed by FontStyleType, and SelectedFontStyle holds one of these
        /// pairs, so selecting a style means looking up an entry by key.
        /// </summary>
        private Dictionary<FontStyleType, string> fontStyles;
        private KeyValuePair<FontStyleType, string> selectedFontStyle;
        private int[] fontSizes;
        private int selectedFontSize;
        private bool isCheckedUnderLineSingle;
        private FontDecorationType selectedFontDecoration;
        private Color comboBackground;
        /// <summary>
        /// Chooses which Setting group SetFontSetting reads: 0 reads the Room_ fields, and any
        /// other value reads the String_ fields.
        /// </summary>
        private int type;
        private bool isCheckedLabel;
        private bool isCheckedFrame;
        private Color comboBackground3;

        public FontSettingViewModel()
        {
            // Copies the system font families into a fresh array, so FontList is an array owned by
            // this instance rather than the shared system collection.
            FontFamily[] copyFontList = new FontFamily[Fonts.SystemFontFamilies.Count];
            Fonts.SystemFontFamilies.CopyTo(copyFontList, 0);
            this.fontList = copyFontList;
            // Builds a new dictionary from the constant table, so editing or replacing entries
            // here leaves CommonConst.FONT_STYLES as it is.
            this.fontStyles = CommonConst.FONT_STYLES.Select(x => x).ToDictionary(x => x.Key, x => x.Value);
            // The sizes are copied for the same reason: this instance owns its array and the
            // constant array is left unchanged.
            int[] copyFontSize = new int[CommonConst.FONT_SIZE.Length];
            Array.Copy(CommonConst.FONT_SIZE, copyFontSize, CommonConst.FONT_SIZE.Length);
            this.fontSizes = copyFontSize;

            // Fonts are matched by their string form against CommonConst.DEFAULT_FONT; when no
            // installed family matches, SelectedFont stays null.
            var findDefaultFont = this.FontList.Where(x => x.ToString() == CommonConst.DEFAULT_FONT).FirstOrDefault();
            if(findDefaultFont != null)
            {
                this.SelectedFont = findDefaultFont;
            }

            // FirstOrDefault over a dictionary yields a pair, never null: if Normal were absent,
            // the result would be the default pair with a null Value, and it is assigned here
            // without a check.
            var findFontStyle = this.FontStyles.Where(x => x.Key == FontStyleType.Normal).FirstOrDefault();
            this.SelectedFontStyle = findFontStyle;
            this.SelectedFontSize = CommonConst.DEFAULT_FONT_SIZE;
            this.IsCheckedUnderLineSingle = false;
            this.ComboBackground = Colors.Black;
            this.IsCheckedLabel = false;
            this.IsCheckedFrame = false;
            this.ComboBackground3 = Colors.White;
        }

        public IEnumerable<FontFamily> FontList
        {
            get { return this.fontList; }
            set
            {
                if (this.fontList == value)
                {
                    return;
                }

                this.fontList = value;
                this.RaisePropertyChanged();
            }
        }

        public FontFamily SelectedFont
        {
            get { return this.selectedFont; }
            set
            {
                if (this.selectedFont == value)
                {
                    return;
                }

                this.selectedFont = value;
                this.RaisePropertyChanged();
            }
        }

        public Dictionary<FontStyleType, string> FontStyles
        {
            get { return this.fontStyles; }
            set
            {
                if (this.fontStyles == value)
                {
                    return;
                }

                this.fontStyles = value;
                this.RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Unlike the other setters, this one raises a notification even when the same pair is
        /// assigned again.
        /// </summary>
        public KeyValuePair<FontStyleType, string> SelectedFontStyle
        {
            get { return this.selectedFontStyle; }
            set
            {
                this.selectedFontStyle = value;
                this.RaisePropertyChanged();
            }
        }

        public int[] FontSizes
        {
            get { return this.fontSizes; }
            set
            {
                if (this.fontSizes == value)
                {
                    return;
                }

                this.fontSizes = value;
                this.RaisePropertyChanged();
            }
        }

        public int SelectedFontSize
        {
            get { return this.selectedFontSize; }
            set
            {
                if (this.selectedFontSize == value)
                {
                    return;
                }
                this.selectedFontSize = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsCheckedUnderLineSingle
        {
            get { return this.isCheckedUnderLineSingle; }
            set
            {
                if (this.isCheckedUnderLineSingle == value)
                {
                    return;
                }
                this.isCheckedUnderLineSingle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Neither the constructor nor SetFontSetting assigns this, so it keeps its enum default
        /// until a binding or caller sets it.
        /// </summary>
        public FontDecorationType SelectedFontDecoration
        {
            get { return this.selectedFontDecoration; }
            set
            {
                if (this.selectedFontDecoration == value)
                {
                    return;
                }

                this.selectedFontDecoration = value;
                this.RaisePropertyChanged();
            }
        }

        public Color ComboBackground
        {
            get { return this.comboBackground; }
            set
            {
                if (this.comboBackground == value)
                {
                    return;
                }

                this.comboBackground = value;
                this.RaisePropertyChanged();
            }
        }

        public int Type
        {
            get
            {
                return this.type;
            }
            set
            {
                if (this.type == value)
                {
                    return;
                }

                this.type = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsCheckedLabel
        {
            get { return this.isCheckedLabel; }
            set
            {
                if (this.isCheckedLabel == value)
                {
                    return;
                }
                this.isCheckedLabel = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsCheckedFrame
        {
            get { return this.isCheckedFrame; }
            set
            {
                if (this.isCheckedFrame == value)
                {
                    return;
                }
                this.isCheckedFrame = value;
                this.RaisePropertyChanged();
            }
        }

        public Color ComboBackground3
        {
            get { return this.comboBackground3; }
            set
            {
                if (this.comboBackground3 == value)
                {
                    return;
                }

                this.comboBackground3 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Uses the stored user setting, or a new Setting with its own defaults when storage holds
        /// none, and applies it through SetFontSetting.
        /// </summary>
        public void SetFont()
        {
            var setting = SettingsStorage.Instance.UserSetting;

            if (setting == null)
                setting = new Setting();

            SetFontSetting(setting);
        }

        private void SetFontSetting(Setting setting)
        {
            string fontFamilyDefault;
            FontStyleType type;
            // Each int flag maps to a bool where any nonzero value counts as checked, so a stored
            // underline value of 2 still checks underline. Colors go through CommonUtils.GetColor,
            // and the font name and style are kept for the lookups below.
            if (Type == 0)
            {
                fontFamilyDefault = setting.Room_font_name;
                type = (FontStyleType)setting.Room_font_style;
                SelectedFontSize = setting.Room_font_size;
                IsCheckedUnderLineSingle = setting.Room_font_underline == 0 ? false : true;
                ComboBackground = CommonUtils.GetColor(setting.Room_font_forecolor);
                IsCheckedLabel = setting.Room_label == 0 ? false : true;
                IsCheckedFrame = setting.Room_label_frame == 0 ? false : true;
                ComboBackground3 = CommonUtils.GetColor(setting.Room_label_color);
            }
            else
            {
                fontFamilyDefault = setting.String_font_name;
                type = (FontStyleType)setting.String_font_style;
                SelectedFontSize = setting.String_font_size;
                IsCheckedUnderLineSingle = setting.String_font_underline == 0 ? false : true;
                ComboBackground = CommonUtils.GetColor(setting.String_font_forecolor);
                IsCheckedLabel = setting.String_label == 0 ? false : true;
                IsCheckedFrame = setting.String_label_frame == 0 ? false : true;
                ComboBackground3 = CommonUtils.GetColor(setting.String_label_color);
            }

            // The stored name is matched in the same way as the default font; if it matches no
            // installed family, the font chosen by the constructor stays selected.
            var findFontSet = this.FontList.Where(x => x.ToString() == fontFamilyDefault).FirstOrDefault();
            if (findFontSet != null)
            {
                this.SelectedFont = findFontSet;
            }

            // The stored int was cast to FontStyleType. A key that isn't in FontStyles yields the
            // default pair with a null Value, so this check keeps the current style instead of
            // selecting that empty pair.
            var findFontStyleSet = this.FontStyles.Where(x => x.Key == type).FirstOrDefault();
            if (findFontStyleSet.Value != null)
            {
                this.SelectedFontStyle = findFontStyleSet;
            }
        }
    }
}

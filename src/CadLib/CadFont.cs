/*
 * Holds text font settings in a form XmlSerializer can write. The WPF Color, FontStyle and
 * FontWeight values live in private fields behind XmlIgnore properties, and string twins convert
 * them to and from attribute text. The constructor applies fixed defaults through Initialize.
 * InitializeGlobal instead copies the application's room font settings and returns this for
 * chaining.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Constants;
using IxbeZo.Data.Storage;

namespace IxbeZo.CadLib
{
    // フォント設定
    [Serializable]
    public class CadFont : ICloneable
    {
        // フォント名
        [XmlAttribute("name")]
        public string Name { get; set; }

        // 文字色
        private Color color;
        [XmlIgnore]
        public Color Color { get { return color; } set { color = value; } }
        [XmlAttribute("color")]
        public string XmlColor
        {
            // Color.ToString gives the "#AARRGGBB" form, which ColorConverter reads back as the
            // same color. An unrecognised string makes the setter throw.
            get { return color.ToString(); }
            set { color = (Color)ColorConverter.ConvertFromString(value); }
        }

        // 文字背景色
        private Color backColor;
        [XmlIgnore]
        public Color BackColor { get { return backColor; } set { backColor = value; } }
        [XmlAttribute("backColor")]
        public string XmlBackColor
        {
            get { return backColor.ToString(); }
            set { backColor = (Color)ColorConverter.ConvertFromString(value); }
        }

        // 文字種別
        private FontStyle style;
        [XmlIgnore]
        public FontStyle Style { get { return style; } set { style = value; } }
        [XmlAttribute("style")]
        public string XmlStyle
        {
            // Goes through the WPF type converter, so the value round-trips as a name such as
            // "Italic".
            get { return TypeDescriptor.GetConverter(typeof(FontStyle)).ConvertToString(style); }
            set
            {
                TypeConverter fsc = TypeDescriptor.GetConverter(typeof(FontStyle));
                style = (FontStyle)fsc.ConvertFromString(value);
            }
        }

        // フォントウェイト（太さ）
        private FontWeight weight;
        [XmlIgnore]
        public FontWeight Weight { get { return weight; } set { weight = value; } }
        [XmlAttribute("weight")]
        public string XmlWeight
        {
            // Uses the same converter pattern as the style, with values such as "Bold".
            get { return TypeDescriptor.GetConverter(typeof(FontWeight)).ConvertToString(weight); }
            set
            {
                TypeConverter fwc = TypeDescriptor.GetConverter(typeof(FontWeight));
                weight = (FontWeight)fwc.ConvertFromString(value);
            }
        }

        // 文字サイズ
        [XmlAttribute("size")]
        public double Size { get; set; }

        // 文字透過度
        private double fontTransparency = 1.0;

        // 文字フリンジ
        [XmlAttribute("isFringing")]
        public bool IsFringing { get; set; }

        // 縦書き
        [XmlAttribute("isTate")]
        public bool IsTate { get; set; }

        // アンダーライン設定
        [XmlAttribute("isUnderline")]
        public bool IsUnderline { get; set; }

        // 文字枠
        [XmlAttribute("isFraming")]
        public bool IsFraming { get; set; }

        // 文字透過度
        [XmlAttribute("fontTransparency")]
        public double FontTransparency { get { return fontTransparency; } set { fontTransparency = value; } }

        // ラベル用の塗りつぶし背景色
        private Color labelColor;
        [XmlIgnore]
        public Color LabelColor { get { return labelColor; } set { labelColor = value; } }
        [XmlAttribute("labelColor")]
        public string XmlLabelColor
        {
            get { return labelColor.ToString(); }
            set { labelColor = (Color)ColorConverter.ConvertFromString(value); }
        }

        public CadFont()
        {
            // Defaults are applied first, so any attribute missing from the XML keeps its default
            // when the serializer fills an instance.
            Initialize();
        }
        // ローカルの初期化
        public void Initialize()
        {
            Name = CommonConst.DEFAULT_FONT;
            Color = Colors.Black;
            BackColor = Colors.Transparent;
            Style = FontStyles.Normal;
            Weight = FontWeights.Normal;
            Size = CommonConst.DEFAULT_FONT_SIZE;
            IsFringing = true;
            IsTate = false;
            IsUnderline = false;
            IsFraming = false;
            LabelColor = Colors.White;
        }
        // グローバルの初期化
        public CadFont InitializeGlobal()
        {
            // When CadSetting is null, each field falls back to the same default that Initialize
            // uses. FontTransparency is not copied.
            Name = AppStorage.Instance.CadSetting?.RoomFont.Name ?? CommonConst.DEFAULT_FONT;
            Color = AppStorage.Instance.CadSetting?.RoomFont.Color ?? Colors.Black;
            BackColor = AppStorage.Instance.CadSetting?.RoomFont.BackColor ?? Colors.Transparent;
            Style = AppStorage.Instance.CadSetting?.RoomFont.Style ?? FontStyles.Normal;
            Weight = AppStorage.Instance.CadSetting?.RoomFont.Weight ?? FontWeights.Normal;
            Size = AppStorage.Instance.CadSetting?.RoomFont.Size ?? CommonConst.DEFAULT_FONT_SIZE;
            IsFringing = AppStorage.Instance.CadSetting?.RoomFont.IsFringing ?? true;
            IsTate = AppStorage.Instance.CadSetting?.RoomFont.IsTate ?? false;
            IsUnderline = AppStorage.Instance.CadSetting?.RoomFont.IsUnderline ?? false;
            IsFraming = AppStorage.Instance.CadSetting?.RoomFont.IsFraming ?? false;
            LabelColor = AppStorage.Instance.CadSetting?.RoomFont.LabelColor ?? Colors.White;
            return this;
        }

        public object Clone()
        {
            // A shallow copy is enough here: every field is a string, a struct or a primitive, so
            // the clone shares nothing mutable.
            return this.MemberwiseClone();
        }
    }
};

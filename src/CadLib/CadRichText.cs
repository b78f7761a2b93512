/*
 * Holds a text string and its alignment for XML storage, with the alignment written as a converter
 * string such as "Center". New instances start with empty text centred. Clone's shallow copy
 * shares nothing mutable, because the two fields are a string and an enum.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    // リッチテキスト
    [Serializable]
    public class CadRichText : ICloneable
    {
        // 文字列
        [XmlAttribute("text")]
        public string Text;

        // 文字揃え位置
        private TextAlignment textAlignment;
        [XmlIgnore]
        public TextAlignment TextAlignment { get { return textAlignment; } set { textAlignment = value; } }
        [XmlAttribute("textAlignment")]
        public string XmlTextAlignment
        {
            get { return TypeDescriptor.GetConverter(typeof(TextAlignment)).ConvertToString(textAlignment); }
            set
            {
                TypeConverter fsc = TypeDescriptor.GetConverter(typeof(TextAlignment));
                textAlignment = (TextAlignment)fsc.ConvertFromString(value);
            }
        }

        public CadRichText()
        {
            Initialize();
        }

        public void Initialize()
        {
            Text = string.Empty;
            TextAlignment = TextAlignment.Center;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    };
};

/*
 * Stores a numbered fixed symbol as XML attributes: type, location, Scale and FloorStyle. clone
 * creates a new instance, lets copyTo copy the base fields and then copies these values. transform
 * only moves the anchor point.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 番号で決まる固定の記号. locationに置き、Scale倍、FloorStyleの色で表示する
    /// </summary>
    [Serializable]
    public class CadStatic : CadElement
    {
        //記号の番号
        [System.Xml.Serialization.XmlAttribute] public int type;
        [System.Xml.Serialization.XmlIgnore] public Point location { get; set; }
        /// <summary>
        /// location goes through the Point TypeConverter in invariant form, so the saved text does
        /// not depend on the user's number format; the setter parses it back the same way.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Location")] public string xml_location
        {
            get
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                return tc.ConvertToInvariantString(this.location);
            }
            set
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                this.location = (Point)tc.ConvertFromInvariantString(value);
            }
        }
        [System.Xml.Serialization.XmlAttribute] public double Scale { get; set; } = 1;
        [System.Xml.Serialization.XmlAttribute] public HeyaStyleType FloorStyle { get; set; }

        public CadStatic()
        {
        }

        public CadStatic(int type)
        {
            this.type = type;
        }

        public override CadElement clone()
        {
            CadStatic c = new CadStatic(type);
            copyTo(c);
            c.location = location;
            c.Scale = Scale;
            c.FloorStyle = FloorStyle;
            return c;
        }

        //移動
        public override void transform(Matrix mt)
        {
            // Only the point is transformed; Scale and FloorStyle are unchanged, so a rotation or
            // mirror moves the symbol without turning it.
            location = mt.Transform(location);
        }
    }
}

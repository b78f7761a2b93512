using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 背景（下書き）の画像. 左上をlocationに置き、Width x Heightの大きさで表示する
    /// </summary>
    [Serializable]
    public class CadImage : CadElement
    {
        [System.Xml.Serialization.XmlIgnore] public Point location { get; set; }
        [System.Xml.Serialization.XmlAttribute("Location")] public string xml_location
        {
            get
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                return tc.ConvertToString(this.location);
            }
            set
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                this.location = (Point)tc.ConvertFromString(value);
            }
        }
        [System.Xml.Serialization.XmlAttribute] public double Width { get; set; }
        [System.Xml.Serialization.XmlAttribute] public double Height { get; set; }

        public CadImage()
        {
            drawLayer = CadFigure.Layer.Back;
            selectLayer = drawLayer;
        }

        public override CadElement clone()
        {
            // 派生の型(CadSvg)もそのまま複製する
            CadImage c = (CadImage)Activator.CreateInstance(GetType());
            copyTo(c);
            c.location = location;
            c.Width = Width;
            c.Height = Height;
            return c;
        }

        //表示する範囲
        public override Geometry getGeometry()
        {
            return new RectangleGeometry(new Rect(location, location + new Vector(Width, Height)));
        }

        //移動と拡大縮小
        public override void transform(Matrix mt)
        {
            location = mt.Transform(location);
            Width *= new Vector(mt.M11, mt.M12).Length;
            Height *= new Vector(mt.M21, mt.M22).Length;
        }
    }
}

/*
 * Stores a tag and three point indices as XML attributes; the copy constructor copies all four
 * fields.
 */
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
  public class CadTriangle
  {
    [XmlAttribute]
    public string tag;

    [XmlAttribute]
    public int i0;
    [XmlAttribute]
    public int i1;
    [XmlAttribute]
    public int i2;

    public CadTriangle()
    {
    }

    public CadTriangle( CadTriangle c )
    {
      tag = c.tag;
      i0 = c.i0;
      i1 = c.i1;
      i2 = c.i2;
    }
  };
};

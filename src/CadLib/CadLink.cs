/*
 * Describes one measurement on the site as indices into the site's point list. Two indices mean a
 * boundary segment carrying a length; three mean a height triangle carrying a CadArea. Length
 * edits arrive as text through lengthValue and raise a change notification, and the copy
 * constructor duplicates both the index array and the area.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;

namespace IxbeZo.CadLib
{
  /**
   * 敷地内配置情報
   * pointのインデックスと、収められているテキストを管理
   * tag : 情報タグ
   * length : 2点を結ぶ線分の長さ（実数配置値の表示等）
   * il : インデックス番号
   * area : 三角形の情報
   **/
  public class CadLink : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    [XmlAttribute]
    public string tag { get; set; }

    private double _length;
    [XmlAttribute]
    public double length
    {
      get { return _length; }
      set {
        // oldLength keeps the value being replaced. The notification names lengthValue, the bound
        // text, rather than length.
        if ( _length.CompareTo( value ) != 0 ) {
          oldLength = _length;
          _length = value;
          OnPropertyChanged( "lengthValue" );
        }
      }
    }

    [XmlIgnore]
    public string lengthValue
    {
      // A length below 1 shows "****"; otherwise up to two decimals are shown, so 1234.567 shows
      // "1234.57".
      get { return length < 1 ? "****" : length.ToString( "#####.##" ); }
      set {
        double num;
        if ( double.TryParse( value , out num ) ) {
          if ( length.CompareTo( num ) != 0 ) length = num;
        } else {
          // Text that cannot be parsed sets the length to 0, which then displays as "****".
          if ( length.CompareTo( 0.0 ) != 0 ) length = 0.0;
        }
      }
    }

    [XmlAttribute]
    public int[] il;

    [XmlIgnore]
    public int _areaIndex;

    // CadAreaを管理できるイメージ
    public CadArea area { get; set; }

    [XmlIgnore]
    public bool isSelected { get; set; }

    [XmlIgnore]
    public int point0 { get { return il[0]; } }
    [XmlIgnore]
    public int point1 { get { return il[1]; } }
    [XmlIgnore]
    public int point2 { get { return il[2]; } }

    [XmlIgnore]
    public string Name
    {
      get {
        // Two-index links show 1-based point numbers, so il {0, 2} gives "1 - 3". Any other count
        // of indices shows the height label.
        string name = ( il.Length == 2 ) ? string.Format( "{0} - {1}" , ( il[0] + 1 ) , ( il[1] + 1 ) ) : string.Format( "高さ" );
        return name;
      }
    }

    // 元の長さ
    [XmlIgnore]
    public double oldLength { get; set; }

    public CadLink()
    {
    }

    // コピーコンストラクタ
    public CadLink( CadLink c )
    {
      tag = c.tag;
      length = c.length;
      area = ( c.area == null ) ? null : new CadArea( c.area );
      // A three-index link without an area is rejected, because makeLines reads area for height
      // links.
      if ( ( c.il.Length == 3 ) && area == null ) throw new Exception();

      oldLength = c.oldLength;

      il = new int[c.il.Length];
      for ( int ii = 0 ; ii < c.il.Length ; ii++ ) {
        il[ii] = c.il[ii];
      }
    }

    // 汎用コンストラクタその1
    public CadLink( string tag , int i0 , int i1 )
        : this()
    {
      this.tag = tag;
      il = new int[2];
      il[0] = i0;
      il[1] = i1;
    }

    // 汎用コンストラクタその2
    public CadLink( string tag , int i0 , int i1 , int i2 )
        : this()
    {
      this.tag = tag;
      il = new int[3];
      il[0] = i0;
      il[1] = i1;
      il[2] = i2;
    }

    protected virtual void OnPropertyChanged ( string name )
    {
      PropertyChanged?.Invoke( this , new PropertyChangedEventArgs( name ) );
    }
  };
};

/*
 * Holds a triangle's symbol, base and height, and works out its area from them. Each setter raises
 * a change notification only when the value really changes, and the base and height setters also
 * notify "Area", because that property is derived from both.
 */
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
  public class CadArea : INotifyPropertyChanged
  {
    private string _Symbol;
    private double _BaseLen;
    private double _HeightLen;

    public event PropertyChangedEventHandler PropertyChanged;

    public CadArea() { }

    public CadArea( CadArea ta )
    {
      _Symbol = ta.Symbol;
      _BaseLen = ta.BaseLen;
      _HeightLen = ta._HeightLen;
    }

    public string Symbol
    {
      get { return _Symbol; }
      set { if ( _Symbol != value ) { _Symbol = value; OnPropertyChanged( "Symbol" ); } }
    }

    public double BaseLen
    {
      get { return _BaseLen; }
      set {
        // A new value that almostEqu treats as equal to the old one is ignored, so no
        // notifications are raised for it.
        if ( !CadCom.almostEqu( _BaseLen , value ) ) {
          _BaseLen = value;
          OnPropertyChanged( "BaseLen" );
          OnPropertyChanged( "Area" );
        }
      }
    }

    public double HeightLen
    {
      get { return _HeightLen; }
      set {
        if ( !CadCom.almostEqu( _HeightLen , value ) ) {
          _HeightLen = value;
          OnPropertyChanged( "HeightLen" );
          OnPropertyChanged( "Area" );
        }
      }
    }

    // 三角形の面積
    public double Area
    {
      get {
        // Each length is first rounded to two decimals through the "F" format and parsed back,
        // then multiplied. For example, base 3.456 and height 2 become 3.46 and 2.00, giving 3.46
        // before CadCom.norm is applied.
        double area = ( double.Parse( _HeightLen.ToString( "F" ) ) * double.Parse( _BaseLen.ToString( "F" ) ) ) * ( 0.5 );
        return CadCom.norm( area );
      }
    }

    protected virtual void OnPropertyChanged ( string name )
    {
      PropertyChanged?.Invoke( this , new PropertyChangedEventArgs( name ) );
    }
  };
};

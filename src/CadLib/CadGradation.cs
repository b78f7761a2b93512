/*
 * Stores a figure's gradient fill settings, a direction and a manual-adjustment flag, both
 * serialized as XML attributes, and maps a direction to a start point and an end point whose
 * coordinates lie between 0 and 1.
 */
using IxbeZo.Views.Info;
using System.Windows;
using System.Xml.Serialization;

namespace IxbeZo.CadLib;
public class CadGradation
{
    private GradationStyleType direction;
    private bool isManual;

    [XmlAttribute] public GradationStyleType Direction { get => direction; set => direction = value; }

    public CadGradation clone()
    {
        return new CadGradation(){
            Direction = Direction
        };
    }

    //塗りつぶし開始位置と終了位置を求める
    public static StartEndPoint GetGradationPoint(GradationStyleType direction)
    {
        // StartEndPoint exposes its Points as public fields, so the switch below can set X and Y
        // on the local copy one coordinate at a time.
        StartEndPoint points = new(new(), new());
        switch (direction) {
        case GradationStyleType.Horizontal:
            points.StartPoint.X = 0; points.StartPoint.Y = 0.5;
            points.EndPoint.X = 1; points.EndPoint.Y = 0.5;
            break;
        case GradationStyleType.Vertical:
            points.StartPoint.X = 0.5; points.StartPoint.Y = 0;
            points.EndPoint.X = 0.5; points.EndPoint.Y = 1;
            break;
        // Diagonal and LeftTop give the same result: top-left (0,0) to bottom-right (1,1).
        case GradationStyleType.Diagonal:
        case GradationStyleType.LeftTop:
            points.StartPoint.X = 0; points.StartPoint.Y = 0;
            points.EndPoint.X = 1; points.EndPoint.Y = 1;
            break;
        // Radial starts at the centre (0.5,0.5) rather than at an edge.
        case GradationStyleType.Radial:
            points.StartPoint.X = 0.5; points.StartPoint.Y = 0.5;
            points.EndPoint.X = 1; points.EndPoint.Y = 1;
            break;
        // Any other value falls back to the horizontal points, the same as Horizontal.
        default:
            points.StartPoint.X = 0; points.StartPoint.Y = 0.5;
            points.EndPoint.X = 1; points.EndPoint.Y = 0.5;
            break;
        }
        return points;
    }

    //塗りつぶし修正を行っているかどうか
    [XmlAttribute] public bool IsManual { get => isManual; set => isManual = value; }
}

//始点， 終点構造体
public struct StartEndPoint
{
    public Point StartPoint;
    public Point EndPoint;

    public StartEndPoint(Point firstPoint, Point secondPoint)
    {
        StartPoint = firstPoint;
        EndPoint = secondPoint;
    }
}

/*
 * Describes a hatch fill. It holds a colour, serialized as a string, a style, and a pen whose
 * brush is the same brush the colour property writes to. getPoints turns a bounding box into hatch
 * line segments, spaced by the application's pitch setting, for the requested style. getTatamiData
 * normalizes a polygon and checks that it is a rectangle of tatami size. It then picks a .fig file
 * name from the side ratio and the jou10 value, and returns the endpoints of the longest side.
 */
using IxbeZo.Data.Storage;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace IxbeZo.CadLib
{
    public class CadHatching
    {
        //ハッチ描画用のペン
        private Pen hatchPen = new(){DashStyle = null};

        //ハッチのペンの色
        private SolidColorBrush hatchPenBrush = new();

        //選択されたハッチ色
        private int selectedHatchColor = 0;

        private string tatamiFile;

        /// <summary>
        /// Reads and writes the brush that the constructor attaches to hatchPen, so a colour change
        /// also shows up in the pen that getPen returns.
        /// </summary>
        [XmlIgnore] public Color color {
            get => hatchPenBrush.Color;
            set => hatchPenBrush.Color = value;
        }

        //選択したハッチ色
        [XmlAttribute("Color")] public string xml_color {
            // The colour round-trips as its ColorConverter string; setting a string that
            // ColorConverter cannot parse makes the setter throw.
            get => color.ToString();
            set => color = (Color)ColorConverter.ConvertFromString(value);
        }

        [XmlAttribute] public Views.Info.HatchingStyleType HatchStyle { get; set; }

        //吹抜けの塗りつぶしの場合はtrue
        [XmlAttribute] public bool isRevFlag { get; set; }

        //選択された色番号 (0=個別色、1=黒、2=白、3=赤)
        [XmlAttribute] public int SelectedHatchColor {
            get => selectedHatchColor;
            set {
                selectedHatchColor = value;
                // Index 0 keeps the current colour. value & 3 maps any int into 0–3, so 5 selects
                // black (1) and -1 selects red (3). Because indexes 1–3 overwrite color, whichever
                // of Color and SelectedHatchColor is set last decides the final colour.
                Color[] cl={color,Colors.Black,Colors.White,Colors.Red};
                color = cl[value & 3];
            }
        }

        [XmlIgnore]  //畳ハッチのファイル名を持つ
        public string TatamiFile { get => tatamiFile; set => tatamiFile = value; }


        public CadHatching()
        {
            hatchPen.Brush = hatchPenBrush;
        }

        //クローンを作る
        public CadHatching clone()
        {
            // The initializer sets the selectedHatchColor field directly and skips the property
            // setter, then copies color, so the clone keeps the exact colour even when the index
            // is 0.
            return new CadHatching() {
                HatchStyle = HatchStyle,
                selectedHatchColor = selectedHatchColor,
                color = color
            };
        }

        //描画用のペンを取得する
        public Pen getPen()
        {
            return hatchPen;
        }

        //外接矩形からハッチ用の線のリストを求める
        public List<StartEndPoint> getPoints(Rect rect, Views.Info.HatchingStyleType type)
        {
            return getPoints(rect.Left, rect.Right, rect.Top, rect.Bottom, type);
        }

        //四隅からハッチ用の線リストを求める
        public List<StartEndPoint> getPoints(double left, double right, double top, double bottom, Views.Info.HatchingStyleType type)
        {
            List<StartEndPoint> linelist = [];   //返却用の線リスト
            Point sp = new();  //線1本ずつの始点位置
            Point ep = new();  //線1本ずつの終点位置
            // Every loop below steps by pitchSize, so it has to be positive for the loops to end.
            int pitchSize = AppStorage.Instance.CadSetting.PitchSize;   //ハッチの間隔値

            //範囲を間隔に合わせて外側へ広げる
            double left1 = Math.Round(left / pitchSize) * pitchSize - pitchSize;
            double right1 = Math.Round(right / pitchSize) * pitchSize + pitchSize;
            double top1 = Math.Round(top / pitchSize) * pitchSize - pitchSize;
            double bottom1 = Math.Round(bottom / pitchSize) * pitchSize + pitchSize;

            //横線を求めて代入
            if (type == Views.Info.HatchingStyleType.Horizontal || type == Views.Info.HatchingStyleType.Cross) {
                sp.X = left1; ep.X = right1;
                // Lines lie at top1, top1+pitch and so on, strictly above bottom1, so no line is
                // placed on bottom1 itself.
                for (double cy = top1; cy < bottom1; cy += pitchSize) {
                    sp.Y = cy; ep.Y = cy;
                    linelist.Add(new StartEndPoint(sp, ep));
                }
            }
            //縦線を求めて代入
            if (type == Views.Info.HatchingStyleType.Vertical || type == Views.Info.HatchingStyleType.Cross) {
                sp.Y = top1; ep.Y = bottom1;
                for (double cx = left1; cx < right1; cx += pitchSize) {
                    sp.X = cx; ep.X = cx;
                    linelist.Add(new StartEndPoint(sp, ep));
                }
            }

            //右上がり線を求めて代入
            if (type == Views.Info.HatchingStyleType.BDiagonal || type == Views.Info.HatchingStyleType.Diagcross) {

                // Each diagonal spans the shorter side at 45°. When the box is wider than tall, a
                // line runs from (cx, top1) down to (cx−H, bottom1), where H is the height. cx
                // runs on to right1+H so that the lower-right corner is still covered.
                if (right1 - left1 > bottom1 - top1) {
                    sp.Y = top1; ep.Y = bottom1;  //左から
                    double lineLength = bottom1 - top1;
                    for (double cx = left1; cx < right1 + lineLength; cx += pitchSize) {
                        sp.X = cx; ep.X = cx - lineLength;
                        linelist.Add(new StartEndPoint(new Point(cx, top1), new Point(cx - lineLength, bottom1)));
                    }
                }
                else {
                    // When the box is taller than wide, a line runs from (left1, cy) to (right1,
                    // cy−W), where W is the width. cy runs on to bottom1+W so that the bottom rows
                    // are covered.
                    sp.X = left1; ep.X = right1;     //上から
                    double lineLength = right1 - left1;
                    for (double cy = top1; cy < bottom1 + lineLength; cy += pitchSize) {
                        sp.Y = cy; ep.Y = cy - lineLength;
                        linelist.Add(new StartEndPoint(sp, ep));
                    }
                }
            }

            //左上がり線を求めて代入
            if (type == Views.Info.HatchingStyleType.FDiagonal || type == Views.Info.HatchingStyleType.Diagcross) {
                if (right1 - left1 > bottom1 - top1) {
                    // This is the mirror of the case above: each line goes from (cx, bottom1) up
                    // to (cx−H, top1).
                    sp.Y = bottom1; ep.Y = top1;    //左から
                    double lineLength = bottom1 - top1;
                    for (double cx = left1; cx < right1 + lineLength; cx += pitchSize) {
                        sp.X = cx; ep.X = cx - lineLength;
                        linelist.Add(new StartEndPoint(sp, ep));
                    }
                }
                else {
                    sp.X = left1; ep.X = right1;      //下から
                    double lineLength = right1 - left1;
                    // Here cy counts down from bottom1+W to top1, and each line runs from (left1,
                    // cy−W) to (right1, cy).
                    for (double cy = bottom1 + lineLength; cy >= top1; cy -= pitchSize) {
                        sp.Y = cy - lineLength; ep.Y = cy;
                        linelist.Add(new StartEndPoint(sp, ep));
                    }
                }
            }

            return linelist;
        }

        /// <summary>
        /// 畳ハッチの情報を作成
        /// </summary>
        /// <param name="points">間取りの四隅</param>
        /// <param name="folder">畳ファイルのフォルダ</param>
        /// <param name="jou10">畳の値</param>
        /// <returns>TatamiData</returns>
        public TatamiData? getTatamiData(List<Point> points, string folder, int jou10)
        {
            // Every failure path returns this empty object, with Name null and default points, so
            // the method never returns null.
            TatamiData tatamiData = new();

            // normalizePolygon removes vertices from the caller's list in place and returns that
            // same list.
            points = normalizePolygon(points);  //畳として目的ないデータを削除する
            int pointCount = points.Count;
            // Exactly four corners must remain after normalization.
            if (pointCount != 4) {
                return tatamiData;  //畳は四隅以外は無理
            }

            // ポリゴンが正方形または長方形かを調べる

            // 最初の片側を長辺と思って進む
            Point pt1, pt2;
            // The closing edge, from the last point back to the first, acts as the previous edge
            // for the first corner. Edge i runs from points[i] to points[i+1], so the starting
            // longSideIndex of 3 refers to that closing edge.
            pt1 = points[pointCount - 1];
            pt2 = points[0];
            Vector prevDir = new(pt2.X - pt1.X, pt2.Y - pt1.Y);
            int longSideIndex = pointCount - 1;     // ポリゴンの最長片側のインデックス
            // ポリゴンが正方形または長方形なら最初の片側の長さがポリゴンの最長か最短に等しい
            double prevLength = prevDir.Length;
            prevDir.Normalize();
            double maxLength = prevLength;
            double minLength = prevLength;

            // 2片側目以降の角度が直角かどうか、最長、最短より小さい片側がないかを調べる
            for (int i = 0; i < pointCount; ++i) {
                int nextIndex = i == pointCount - 1 ? 0 : i + 1;
                pt1 = points[i];
                pt2 = points[nextIndex];
                Vector nextDir = new(pt2.X - pt1.X, pt2.Y - pt1.Y);
                var nextLength = nextDir.Length;
                // This is the dot product of the reversed previous edge and the next edge, scaled
                // by their lengths. A result above 0.001 means the corner is not close enough to a
                // right angle.
                if (Math.Abs(-prevDir.X * nextDir.X + -prevDir.Y * nextDir.Y) / (prevLength * nextLength) > 0.001) {
                    return tatamiData;
                }
                // The comparison is strict, so equal sides keep the earlier index. For a square,
                // longSideIndex stays 3.
                if (maxLength < nextLength) {
                    maxLength = nextLength;
                    longSideIndex = i;
                }
                if (minLength > nextLength) {
                    minLength = nextLength;
                }
                prevDir = nextDir;
                prevLength = nextLength;
            }

            // This is the vertex after the long side's start, so pt1→pt2 below is the longest edge
            // itself. For example, in a square it is points[3]→points[0].
            int shortSideIndex = longSideIndex == pointCount - 1 ? 0 : longSideIndex + 1;

            // A rectangle whose shortest side is under 1700 drawing units is rejected, and its
            // points are left unset.
            if (minLength < 1700) {
                return tatamiData;  // 短辺が1700未満なら畳ではない
            }

            // 短辺と長辺の比から3畳か4畳か5畳・・・8畳かを求める
            pt1 = points[longSideIndex];
            pt2 = points[shortSideIndex];
            // The ratio is always at least 1. For example, a 2730×3640 room gives 1.3333, and with
            // jou10 60 that selects the 6畳 file.
            double longshortRatio = maxLength /  minLength;

            // ファイルを探す
            string? fileName = null;
            // The file name gets a leading backslash and is joined directly to folder.
            const string basicPath = "\\";
            // Each ratio test allows ±0.01. If nothing matches, Name stays null, but StartPoint
            // and EndPoint are still filled in.
            if (Math.Abs(longshortRatio - 1.5) < 0.01 && jou10 == 30) {
                fileName = basicPath + "3畳.fig";
            }
            else if (Math.Abs(longshortRatio - 2.0) < 0.01) {
                if (jou10 == 40) {
                    fileName = basicPath + "4畳.fig";
                }
                else if (jou10 == 90) {
                    fileName = basicPath + "9畳.fig";
                }
            }
            else if (Math.Abs(longshortRatio - 2.5) < 0.01 && jou10 == 50) {
                fileName = basicPath + "5畳.fig";
            }
            else if (Math.Abs(longshortRatio - 1.3333) < 0.01 && jou10 == 60) {
                fileName = basicPath + "6畳.fig";
            }
            else if (Math.Abs(longshortRatio - 1.6666) < 0.01 && jou10 == 75) {
                fileName = basicPath + "7.5畳.fig";
            }
            else if (Math.Abs(longshortRatio - 1.25) < 0.01 && jou10 == 100) {
                fileName = basicPath + "10畳.fig";
            }
            else if (Math.Abs(longshortRatio - 1.0) < 0.01) {
                if (jou10 == 80) {
                    fileName = basicPath + "8畳.fig";
                }
                else if (jou10 == 45) {
                    fileName = HatchStyle == Views.Info.HatchingStyleType.MigiTomoe ? basicPath + "4.5畳R.fig":basicPath + "4.5畳.fig";
                }
                else if (jou10 == 20) {
                    fileName = basicPath + "2畳.fig";
                }
            }
            if (fileName != null) {
                tatamiData.Name = folder + fileName;
            }
            tatamiData.StartPoint = pt1;
            tatamiData.EndPoint = pt2;
            return tatamiData;
        }

        // ポリゴンの正規化
        // 同じ向きのベクトルは1片に統一する
        // 長さ0の片は前の片に吸収する
        List<Point> normalizePolygon(List<Point> pos)
        {
            // Drops a vertex when its incoming edge is shorter than eps or is parallel or
            // antiparallel to its outgoing edge. For example, (0,0),(5,0),(10,0),(10,10),(0,10)
            // loses (5,0) and is left with four corners. pos must be non-empty, because pos[0] is
            // read first.
            const double  eps = 0.0001;
            int i = 0;
            int numPt = pos.Count;
            Vector prevDir = new Vector(pos[0].X - pos[numPt - 1].X, pos[0].Y - pos[numPt - 1].Y);
            while (i < pos.Count) {
                // The modulo wraps the last vertex's outgoing edge back to pos[0], and pos.Count
                // shrinks as vertices are removed.
                int next = (i + 1) % pos.Count;
                Vector dir = new Vector(pos[next].X - pos[i].X, pos[next].Y - pos[i].Y);
                // A zero-length previous edge means pos[i] repeats the previous point. The cross
                // product is near zero for both straight-through and doubled-back corners, and eps
                // is an absolute value rather than one relative to edge length.
                if (prevDir.Length < eps || Math.Abs(Vector.CrossProduct(prevDir, dir)) < eps) {
                    pos.Remove(pos[i]);
                }
                else {
                    ++i;
                }
                prevDir = dir;
            }
            return pos;
        }
    }

    //畳ハッチの情報
    public class TatamiData
    {
        //畳ハッチの名前
        public string? Name { get; set; }

        //畳を挿入する始点
        public Point StartPoint { get; set; }

        //畳を挿入する終点
        public Point EndPoint { get; set; }
    }
}

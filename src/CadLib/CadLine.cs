/*
 * A drawable line or polygon element built from a geometry (geo) and drawing attributes (attr).
 * When kabeDelete is None, geo is drawn directly. Otherwise every stroked edge is replaced by a
 * 1000×1000 template shape from getKabeDeleteLine. makeKabeDeleteMatrix maps that shape onto the
 * edge using the document's Kabew2 as half the wall thickness. The class also exports SVG,
 * hit-tests a point, reports a filter bit for each layer, and builds wall lines.
 */
using IxbeZo.Views.Info;
using Svg;
using Svg.Pathing;
using System;
using System.Windows;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;

namespace IxbeZo.CadLib
{
    [Serializable]
    public class CadLine:CadElement, ICadDrawable,ICadGeometry,ICadSVG
    {
        public CadDrawAttr attr;
        public CadGeometry geo;

        /// <summary>
        /// This cache is rebuilt from geo on every normal draw and drawGray.
        /// </summary>
        private Geometry? geoCache;

        //壁消し線かどうか
        [System.Xml.Serialization.XmlAttribute] public Views.Info.KabeDeleteType kabeDelete;

        public CadLine()
        {
            // geo is not created here; it must be assigned, for example through setCadGeometry or
            // makeKabe, before the line is drawn or cloned.
            drawLayer = CadFigure.Layer.Figure;
            selectLayer = drawLayer;
            attr = new();
            attr.startCap = PenLineCap.Square;
            attr.endCap = PenLineCap.Square;
            attr.dashCap = PenLineCap.Flat;
            attr.join = PenLineJoin.Miter;
            attr.selectedPenDash = 0;
            kabeDelete = KabeDeleteType.None;
        }

        //CadLineクラスのクローンを作る
        public CadLine(CadLine c):base(c)
        {
            geo = c.geo.clone();
            attr = c.attr.clone();
            kabeDelete = c.kabeDelete;
        }

        /// <summary>
        /// copyTo copies the base-class state, and then geo and attr are cloned, so edits to the
        /// copy do not reach this line's geometry or attributes.
        /// </summary>
        public override CadElement clone()
        {
            CadLine c=new();
            copyTo(c);
            c.geo = geo.clone();
            c.attr = attr.clone();
            c.kabeDelete = kabeDelete;
            return c;
        }

        //線情報を描画
        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer,CadDoc doc)
        {
            if (Views.Info.KabeDeleteType.None == kabeDelete) {
                //通常の線
                geoCache = geo.getPathDraw();
                attr.draw(dc, mag, layer, doc, geo, geoCache);
            }
            else {
                //壁消し線
                for (int jj = 0; jj < geo.Points.Count; ++jj) {
                    if (geo.Points[jj].isStroked) {
                        //辺ごとに処理する
                        var firstPoint = geo.Points[jj].Point;
                        var secondPoint = geo.Points[(jj + 1) % geo.Points.Count].Point;
                        // makeKabeDeleteMatrix reads this direction code: 1 or 2 swaps the ends,
                        // and 2 or 3 flips the shape vertically.
                        int direction = CadCom.getDirection(firstPoint.X, firstPoint.Y,
                            secondPoint.X, secondPoint.Y, secondPoint.X, secondPoint.Y);

                        //データを回転、拡大縮小、移動する
                        var matrix = makeKabeDeleteMatrix(doc.Figure.Kabew2, firstPoint,secondPoint, direction);
                        // A fresh template is built for each edge because transform alters the
                        // item it is applied to.
                        var item = getKabeDeleteLine();
                        item.transform(matrix);

                        //壁消しの種類ごとに描画
                        switch(kabeDelete)
                        {
                        case KabeDeleteType.KanzenKaikou:
                        case KabeDeleteType.KurinukiKaikou:
                            {
                                //選択したら点線表示、通常は実線表示
                                var pt = item.geo.getDraw(layer == CadFigure.Layer.Figure);
                                item.attr.draw(dc, mag, layer, doc, item.geo, pt);
                            }
                            break;
                        // Only SagariKaikou changes the template's dash, to -2; the other kinds
                        // keep the 0 set in the constructor. A kabeDelete value that none of the
                        // three cases covers draws nothing.
                        case KabeDeleteType.SagariKaikou:
                            {
                                //点線で表示
                                item.attr.selectedPenDash = -2;
                                var pt = item.geo.getDraw(layer == CadFigure.Layer.Figure);
                                item.attr.draw(dc, mag, layer, doc, item.geo, pt);
                            }
                            break;
                        }
                    }
                }
            }
        }

        //灰色で線情報を描画
        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            if (Views.Info.KabeDeleteType.None == kabeDelete) {
                //通常の線
                geoCache = geo.getPathDraw();
                attr.drawGray(dc, mag, layer, doc, geo, geoCache);
            }
            else {
                //壁消し線
                for (int jj = 0; jj < geo.Points.Count; ++jj) {
                    if (geo.Points[jj].isStroked) {
                        //辺ごとに処理する
                        var firstPoint = geo.Points[jj].Point;
                        var secondPoint = geo.Points[(jj + 1) % geo.Points.Count].Point;
                        int direction = CadCom.getDirection(firstPoint.X, firstPoint.Y,
                            secondPoint.X, secondPoint.Y, secondPoint.X, secondPoint.Y);

                        //データを回転、拡大縮小、移動する
                        var matrix = makeKabeDeleteMatrix(doc.Figure.Kabew2, firstPoint, secondPoint, direction);
                        var item = getKabeDeleteLine();
                        item.transform(matrix);

                        //壁消しの種類ごとに描画
                        switch (kabeDelete) {
                        case KabeDeleteType.KanzenKaikou:
                        case KabeDeleteType.KurinukiKaikou:
                            {
                                //選択したら点線表示、通常は実線表示
                                var pt = item.geo.getDraw(layer == CadFigure.Layer.Figure);
                                item.attr.drawGray(dc, mag, layer, doc, item.geo, pt);
                            }
                            break;
                        case KabeDeleteType.SagariKaikou:
                            {
                                //点線で表示
                                item.attr.selectedPenDash = -2;
                                var pt = item.geo.getDraw(layer == CadFigure.Layer.Figure);
                                item.attr.drawGray(dc, mag, layer, doc, item.geo, pt);
                            }
                            break;
                        }
                    }
                }
            }
        }



        //壁消し種別ごとに線情報を作成
        private CadLine getKabeDeleteLine()
        {
            // Builds the unit template that every wall-removal edge is drawn from. It has a white
            // fill and a pen of size 3; the pen is white for KanzenKaikou and black otherwise.
            CadLine line = new CadLine() {
                drawLayer = drawLayer,
                selectLayer = selectLayer,
                kabeDelete = kabeDelete
            };

            //線の色とサイズ、塗りの色
            line.attr.color = (kabeDelete == KabeDeleteType.KanzenKaikou) ?
                Colors.White : Colors.Black;
            line.attr.fillColor = Colors.White;
            line.attr.PenSize = 3;
            line.attr.isFill = true;   //塗りのオン

            //線をCADgeoにセットする
            CadGeometry geo = new CadGeometry();
            // isStroked alternates, so only the edges (0,0)→(1000,0) and (1000,1000)→(0,1000) are
            // stroked. The result is two parallel long sides, while the fill covers the whole
            // square.
            geo.Points.Add(new GeomPoint() { isStroked = true, Point = new Point(0, 0) });     //原点0, 0から
            geo.Points.Add(new GeomPoint() { isStroked = false, Point = new Point(1000, 0) });     //直線でX 1000, Y 0に行く
            geo.Points.Add(new GeomPoint() { isStroked = true, Point = new Point(1000, 1000) });   //直線でX 1000, Y 1000に行く
            geo.Points.Add(new GeomPoint() { isStroked = false, Point = new Point(0, 1000) });     //直線でX 0, Y 1000に行く
            line.geo = geo;

            return line;
        }

        //壁消し種別ごとの行列を作成
        private Matrix makeKabeDeleteMatrix(double kabew2,Point sp, Point ep, int dir)
        {
            //まず向きだけ作成する
            Vector aa = new Vector(ep.X - sp.X, ep.Y - sp.Y);
            var lineLength = aa.Length;
            aa.Normalize();
            //始点と終点を壁の厚さの半分だけ内側に寄せる
            Point ptMatrixStart = new Point(kabew2 * aa.X + sp.X, kabew2 * aa.Y + sp.Y);
            Point ptMatrixEnd = new Point(-kabew2 * aa.X + ep.X, -kabew2 * aa.Y + ep.Y);

            //元図形の基準線の始点と終点
            Point p1Matrix = new Point(0, 500);
            Point p2Matrix = new Point(1000, 500);
            //変形前のベクトルのサイズを求める
            double dist = CadCom.dist(p1Matrix, p2Matrix);
            double stLength = kabew2 * 2;    //壁全体の厚さ
            Point stPoint = ptMatrixStart;    //拡大縮小（引っ張る）中心
            double scale = (lineLength - stLength) / dist;  //変形の比率
            // Maps the template's height of 1000 onto the full thickness, 2×kabew2.
            double scaleY = stLength / (1000.0);               //Y方向の比率

            //向きによる始点と終点の入れ替え
            if (dir == 1 || dir == 2) {
                // A negative scale mirrors the template along x, and anchoring it at the end point
                // keeps the same span from 100 to 2900.
                scale = -scale;
                stPoint = ptMatrixEnd;
            }

            //向きによる上下の反転
            if (dir == 3 || dir == 2) {
                scaleY = -scaleY;
            }

            //行列を作る
            Matrix matrix;
            // WPF's Matrix methods append, so a point is translated, then scaled, then rotated in
            // degrees, then translated, in that order.
            matrix = Matrix.Identity;   //変形用の行列作成
            matrix.Translate(-p1Matrix.X, -p1Matrix.Y); //原点に移動
            matrix.Scale(scale, scaleY); //拡大縮小
            matrix.Rotate(Math.Atan2(aa.Y, aa.X) * 180 / Math.PI); //回転
            matrix.Translate(stPoint.X, stPoint.Y); //移動

            return matrix;
        }

        //壁をフィルタをする番号を求める  
        public int getFilterType(CadFigure.Layer layer)    //必要ないレイヤは非表示扱い
        {
            // Wall, GuidLine, Dimension and Joinery are tested against drawLayer, but Wall_White
            // is tested against the layer argument. A wall line therefore returns Kabe even during
            // a Wall_White pass. Anything unmatched falls back to Sen.
            if (drawLayer == CadFigure.Layer.Wall) {
                return FilterType.Kabe.MaskBit();
            }
            else if (layer == CadFigure.Layer.Wall_White) {
                return FilterType.KabeWhite.MaskBit();
            }
            else if (drawLayer == CadFigure.Layer.GuidLine) {
                return FilterType.Guid.MaskBit();
            }
            else if (drawLayer == CadFigure.Layer.Dimension) {
                return FilterType.Sunpou.MaskBit();
            }
            else if (drawLayer == CadFigure.Layer.Joinery) {
                return FilterType.Tategu.MaskBit();
            }
            return FilterType.Sen.MaskBit();
        }

        //図形を求める
        public override Geometry getGeometry()
        {
            // Builds the geometry from geo on every call instead of returning geoCache.
            return geo.getPathDraw();
        }

        //データを回転、拡大縮小、移動する
        public override void transform(Matrix mt)
        {
            geo.transform(mt);
        }

        public CadGeometry getCadGeometry()
        {
            return geo;
        }

        public void setNotifyGeomChanged(NotifyGeomChanged callback)
        {
        }

        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
            // When the line is filled, the fill path is added first, with Layer.none, and the
            // outline second. In SVG, later children paint on top, so the stroke sits over the
            // fill. The outline segments are built with KabeDeleteType.None.
            SvgGroup group = new SvgGroup();
            if (this.attr.isFill) {
                SvgPathSegmentList fillsvg = new();
                SvgPath svgElement = new SvgPath() { PathData = CadElement.svgSegment(fillsvg, geo)};
                group.Children.Add(attr.makeSvg(CadFigure.Layer.none, svgElement, geo, mag));    //塗りの色設定
            }
            SvgPathSegmentList svg = new();
            var svgLine = new SvgPath() { PathData = CadElement.svgSegment(svg, geo, KabeDeleteType.None) };
            group.Children.Add(attr.makeSvg(layer, svgLine, geo, mag));  //線設定
            return group;
        }

        public void setCadGeometry(CadGeometry cg)
        {
            geo = cg;
        }

        //線情報がポイント位置で選択されているかどうかを判断
        public override bool Select(Point po, double er)
        {
            // && binds tighter than ||, so a point hits when the line is filled and inside the
            // fill, or when geo.nearIndex finds something within er (any result other than -1).
            bool isSelected = attr.isFill && getGeometry().FillContains(po) ||
                geo.nearIndex(po, er) != -1;
            return isSelected;
        }

        //壁用の情報を作る
        public static CadLine makeKabe(CadGeometry cg)
        {
            // Both the draw layer and the select layer are set to Wall, which getFilterType then
            // reports as Kabe. Attributes keep the constructor's defaults.
            CadLine kabe = new CadLine();
            kabe.drawLayer = CadFigure.Layer.Wall;  //種別を壁に
            kabe.selectLayer = kabe.drawLayer;      //選択レイヤーも同じ
            kabe.geo = cg;
            return kabe;
        }
    }
}

/*
 * Keeps one outline (a CadGeometry) and an ordered list of drawing attributes, each tied to a
 * layer and a wall-deletion edge type. Drawing, gray drawing and SVG output pick the attributes
 * whose layer shares a bit with the requested layer and run them in list order. Each attribute
 * draws either the full path or a copy where only edges of its own type stay stroked. setAttr
 * keeps drawLayer and selectLayer as the union of attribute layers, and the static helpers derive
 * partial-wall attributes from the plain wall attribute of each wall layer.
 */
using IxbeZo.Views.Info;
using Svg;
using Svg.Pathing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// レイヤーごとの描画属性で描く図形（壁、部屋の床）.
    /// 属性は辺の壁消し種別(strokeType)ごとにも持てて、その種別の辺だけを描く.
    /// </summary>
    [Serializable]
    public class CadDraws : CadElement, ICadDrawable, ICadGeometry, ICadSVG
    {
        /// <summary>
        /// May be null; draw and drawGray then draw nothing. setCadGeometry replaces it and
        /// notifies, while direct assignment does not notify.
        /// </summary>
        public CadGeometry geo;

        //描画属性(描く順、それぞれlayerに描くレイヤーを持つ)
        [XmlElement("Attr")] public List<CadDrawAttr> attrs = new();

        /// <summary>
        /// Set by setNotifyGeomChanged and called only from setCadGeometry; clone does not carry it
        /// to the copy.
        /// </summary>
        private NotifyGeomChanged notifyGeomChanged;

        public CadDraws()
        {
            drawLayer = CadFigure.Layer.none;
            selectLayer = drawLayer;
        }

        public override CadElement clone()
        {
            CadDraws c = new();
            copyTo(c);
            c.geo = geo?.clone();
            // Geometry and attributes are deep copies, so editing the clone leaves this element
            // untouched.
            c.attrs = attrs.Select(x => x.clone()).ToList();
            return c;
        }

        //レイヤーの属性を設定する(同じレイヤー、同じ壁消し種別の属性は置き換える)
        public void setAttr(CadFigure.Layer layer, CadDrawAttr attr)
        {
            attr.layer = layer;
            // Matching is on the exact layer and edge type, so a second call for Wall with type
            // None replaces the first instead of adding; the new attribute goes to the end and
            // draws last.
            attrs.RemoveAll(x => x.layer == layer && x.strokeType == attr.strokeType);
            attrs.Add(attr);
            // Bits are only added here, never cleared, even when an attribute is replaced.
            drawLayer |= layer;
            selectLayer = drawLayer;
        }

        //指定のレイヤー(組み合わせ可)で描く属性を求める
        public List<CadDrawAttr> getAttr(CadFigure.Layer layer)
        {
            // A combined layer matches any attribute that shares a bit, e.g. Wall|Wall_White
            // returns the attributes of both layers.
            return attrs.FindAll(x => (x.layer & layer) != 0);
        }

        //そのレイヤーだけの属性を求める(ないときはnull)
        public List<CadDrawAttr> getLayerAttr(CadFigure.Layer layer)
        {
            var list = attrs.FindAll(x => x.layer == layer);
            return list.Count == 0 ? null : list;
        }

        public CadGeometry getCadGeometry()
        {
            return geo;
        }

        public void setCadGeometry(CadGeometry cg)
        {
            geo = cg;
            notifyGeomChanged?.Invoke();
        }

        public void setNotifyGeomChanged(NotifyGeomChanged callback)
        {
            notifyGeomChanged = callback;
        }

        //属性の壁消し種別の辺だけを線にした図形を求める
        private Geometry getDraw(CadDrawAttr attr)
        {
            // When every vertex already has this attribute's type, the shared outline is drawn
            // directly without cloning; an empty point list also takes this path.
            if (geo.Points.All(x => x.strokeType == attr.strokeType)) {
                return geo.getPathDraw();
            }
            // Works on a clone so the stored outline keeps its stroke flags; an edge already
            // unstroked stays unstroked.
            CadGeometry part = geo.clone();
            foreach (CadGeom g in part.Points) {
                g.isStroked = g.isStroked && g.strokeType == attr.strokeType;
            }
            return part.getPathDraw();
        }

        //レイヤーの属性で描画
        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            if (geo == null) {
                return;
            }
            foreach (CadDrawAttr attr in getAttr(layer)) {
                attr.draw(dc, mag, layer, doc, geo, getDraw(attr));
            }
        }

        //灰色でレイヤーの属性を描画
        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            if (geo == null) {
                return;
            }
            foreach (CadDrawAttr attr in getAttr(layer)) {
                attr.drawGray(dc, mag, layer, doc, geo, getDraw(attr));
            }
        }

        //フィルタをする番号を求める(壁のレイヤーは壁、それ以外は部屋)
        public int getFilterType(CadFigure.Layer layer)
        {
            // Exact match only: Wall_White combined with Floor falls to the room filter, while any
            // combination holding the Wall bit, such as Wall|Floor, takes the wall filter.
            if (layer == CadFigure.Layer.Wall_White) {
                return FilterType.KabeWhite.MaskBit();
            }
            else if ((layer & CadFigure.Layer.Wall) != 0) {
                return FilterType.Kabe.MaskBit();
            }
            return FilterType.Heya.MaskBit();
        }

        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
            SvgGroup group = new SvgGroup();
            foreach (CadDrawAttr attr in getAttr(layer)) {
                if (attr.isFill) {
                    // Fill uses the whole outline regardless of edge type and is built with
                    // Layer.none plus the fill color resolved for this layer.
                    SvgPath fill = new SvgPath() { PathData = CadElement.svgSegment(new SvgPathSegmentList(), geo) };
                    group.Children.Add(attr.makeSvg(CadFigure.Layer.none, fill, geo, mag, attr.getFillColor(doc, layer)));    //塗りの色設定
                }
                // A zero pen, as on full-opening attributes, emits no line; the line path holds
                // only stroked edges of this attribute's type.
                if (attr.PenSize > 0) {
                    SvgPath line = new SvgPath() { PathData = CadElement.svgSegment(new SvgPathSegmentList(), geo, attr.strokeType) };
                    group.Children.Add(attr.makeSvg(layer, line, geo, mag));  //線設定
                }
            }
            return group;
        }

        //図形を求める
        public override Geometry getGeometry()
        {
            return geo.getPathDraw();
        }

        //データを回転、拡大縮小、移動する
        public override void transform(Matrix mt)
        {
            geo.transform(mt);
        }

        //塗りの中か、線の太さの範囲にあれば選択
        public override bool Select(Point po, double er)
        {
            // Half the thickest pen among all attributes widens the edge tolerance, e.g. pens 10
            // and 4 with er 3 accept edges within 8.
            double w = attrs.Count == 0 ? 0 : attrs.Max(x => x.PenSize) / 2;
            // The fill test counts only when some attribute fills; the edge test uses geo's own
            // points, not its chained parts.
            return attrs.Any(x => x.isFill) && getGeometry().FillContains(po) ||
                geo.nearIndex(po, er + w) != -1;
        }

        //壁消し種別ごとの部分壁の属性をすべて作る
        public static void AddAllWallAttr(CadDraws draws)
        {
            foreach (KabeDeleteType type in Enum.GetValues(typeof(KabeDeleteType))) {
                MakePartialWallAttr(draws, type, PenLineCap.Flat);
            }
        }

        /// <summary>
        /// 壁消し種別の辺を描く部分壁の属性を、通常の壁の属性から作る.
        /// 完全開口は描かない、下がり壁は点線、区切開口は壁のまま。壁削除の辺は線にならない.
        /// </summary>
        public static void MakePartialWallAttr(CadDraws draws, KabeDeleteType type, PenLineCap cap)
        {
            if (type == KabeDeleteType.None || type == KabeDeleteType.KabeDelete) {
                return;
            }
            foreach (CadFigure.Layer layer in new[] { CadFigure.Layer.Wall, CadFigure.Layer.Wall_White }) {
                // The template is the attribute with type None on exactly this layer; a layer
                // without one is skipped.
                CadDrawAttr wall = draws.getLayerAttr(layer)?.Find(x => x.strokeType == KabeDeleteType.None);
                if (wall == null) {
                    continue;
                }
                CadDrawAttr attr = wall.clone();
                attr.strokeType = type;
                attr.startCap = cap;
                attr.endCap = cap;
                attr.dashCap = cap;
                if (type == KabeDeleteType.KanzenKaikou) {
                    attr.PenSize = 0;
                }
                else if (type == KabeDeleteType.SagariKaikou && layer == CadFigure.Layer.Wall) {
                    // Only the Wall layer's copy changes its dash choice; the Wall_White copy
                    // keeps the wall's.
                    attr.selectedPenDash = -2;
                }
                // setAttr replaces an earlier attribute of the same layer and type, so repeated
                // calls do not pile up copies.
                draws.setAttr(layer, attr);
            }
        }
    }
}

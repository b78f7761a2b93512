/*
 * Treats a list of drawing elements as one element. Drawing, gray drawing, filter masks, geometry,
 * transforms, hit tests and removal notices are each passed on to the items in Items. The two draw
 * passes skip items that are hidden, not on the requested layer, or not ICadDrawable. The filter
 * mask is the bitwise OR of the drawable items' masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 図面要素のグループ
    /// </summary>
    [Serializable]
    public class CadGroup : CadElement, ICadDrawable
    {
        //グループの要素
        public List<CadElement> Items { get; set; } = new List<CadElement>();

        public CadGroup()
        {
        }

        public override CadElement clone()
        {
            CadGroup c = new CadGroup();
            copyTo(c);
            // Items are cloned one by one, so transforming the copy does not move the original's
            // items.
            c.Items = Items.Select(x => x.clone()).ToList();
            return c;
        }

        //表示する要素のうち、描画するレイヤーにある要素を描画
        public virtual void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            foreach (CadElement ce in Items) {
                // The layer test is a flags intersection: an item is drawn only if its drawLayer
                // shares at least one bit with the requested layer.
                if (ce.visible && (ce.drawLayer & layer) != 0 && ce is ICadDrawable drawable) {
                    drawable.draw(dc, mag, layer, doc);
                }
            }
        }

        //灰色で描画
        public virtual void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            foreach (CadElement ce in Items) {
                if (ce.visible && (ce.drawLayer & layer) != 0 && ce is ICadDrawable drawable) {
                    drawable.drawGray(dc, mag, layer, doc);
                }
            }
        }

        //フィルタをする番号を求める(要素の番号の合計)
        public virtual int getFilterType(CadFigure.Layer layer)
        {
            // Example: items with masks 1 and 4 give 5; an empty group gives 0.
            int mask = 0;
            foreach (ICadDrawable drawable in Items.OfType<ICadDrawable>()) {
                mask |= drawable.getFilterType(layer);
            }
            return mask;
        }

        //要素の図形をまとめた図形
        public override Geometry getGeometry()
        {
            GeometryGroup gg = new GeometryGroup();
            foreach (CadElement ce in Items) {
                Geometry g = ce.getGeometry();
                // Items without geometry are skipped, so an empty group returns an empty
                // GeometryGroup rather than null.
                if (g != null) {
                    gg.Children.Add(g);
                }
            }
            return gg;
        }

        //要素をすべて回転、拡大縮小、移動する
        public override void transform(Matrix mt)
        {
            foreach (CadElement ce in Items) {
                ce.transform(mt);
            }
        }

        //どれかの要素が選択されていればグループを選択
        public override bool Select(Point po, double er)
        {
            // Stops at the first item hit; an empty group is never selected.
            return Items.Any(x => x.Select(po, er));
        }

        //削除される前に要素にも知らせる
        public override void removing(CadFigure fig)
        {
            foreach (CadElement ce in Items) {
                ce.removing(fig);
            }
        }
    }
}

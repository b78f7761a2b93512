/*
 * One floor or fixture figure: an ordered element list that is also the draw order, the current
 * selection and point selection, and undo and redo stacks of commands. Queries derive wall
 * elements, guide-line snap points and bounding rectangles from the items, while wall thickness is
 * read from the application settings on every access rather than stored. Figures load from XML
 * through XmlSerializer, and allDrawableItems visits drawable items over a snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Data.Storage;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 図面(ひとつの階、または備品の図形)
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CadFigureFixpen))]
    public class CadFigure
    {
        /// <summary>
        /// レイヤー(組み合わせて使う)
        /// </summary>
        [Flags]
        public enum Layer
        {
            none = 0,
            Back = 0x0001,          //背景(下絵)
            Floor = 0x0002,         //床
            Wall = 0x0004,          //壁
            Wall_White = 0x0008,    //壁の白抜き
            Joinery = 0x0010,       //建具
            Ceilling = 0x0020,      //天井(柱)
            Figure = 0x0040,        //線・文字
            GuidLine = 0x0080,      //ガイド線
            Dimension = 0x0100,     //寸法
            Exterior = 0x0200,      //外構
            /// <summary>
            /// Union of the ten bits from Back to Exterior.
            /// </summary>
            All = 0x03ff,
        }

        //図面名
        [XmlAttribute] public string name;
        //階の番号
        [XmlAttribute] public int floorSeq;
        //使える階かどうか
        [XmlIgnore] public bool isActive = true;
        //既定の階かどうか
        [XmlIgnore] public bool isDefault;
        //図面要素(描画順)
        public List<CadElement> items = new List<CadElement>();

        //選択中の要素
        [XmlIgnore] public List<CadElement> SelectItems { get; set; } = new List<CadElement>();
        //点移動で選択中の点
        [XmlIgnore] public List<PointsOfCadElement> ListOfPoints { get; set; } = new List<PointsOfCadElement>();

        //実行済みのコマンド(元に戻す履歴)
        internal Stack<ICadCommand> commands = new Stack<ICadCommand>();
        //元に戻したコマンド(やり直す履歴)
        internal Stack<ICadCommand> undoneCommands = new Stack<ICadCommand>();

        public CadFigure()
        {
        }

        //壁の厚さ(設定の壁サイズ)
        public double Kabew => AppStorage.Instance.CadSetting.KabeSize;

        //壁の厚さの半分
        public double Kabew2 => Kabew / 2;

        //部屋と壁レイヤーの図形
        [XmlIgnore]
        public IEnumerable<CadElement> WallItems
        {
            // Rooms always count; a CadDraws counts only when its drawLayer holds the Wall bit, so
            // one on Wall_White alone is left out.
            get { return items.Where(x => x is CadRoom || ((x.drawLayer & Layer.Wall) != 0 && x is CadDraws)); }
        }

        /// <summary>
        /// ガイド線の吸着点(各ガイド線の端点と、ガイド線同士の交点)
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Point> GuidPoints
        {
            get
            {
                List<Point[]> segs = new List<Point[]>();
                // Only lines whose drawLayer is exactly GuidLine; each consecutive vertex pair
                // becomes a straight segment, so an arc edge counts as its chord and no closing
                // edge is added.
                foreach (CadLine l in items.OfType<CadLine>().Where(x => x.drawLayer == Layer.GuidLine && x.geo != null)) {
                    List<CadGeom> pts = l.geo.Points;
                    for (int i = 0; i + 1 < pts.Count; i++) {
                        segs.Add(new Point[] { pts[i].Point, pts[i + 1].Point });
                    }
                }
                // Lazy: each segment yields both ends, then its crossings with every later
                // segment, so each pair is tested once and shared vertices come out more than
                // once. Two crossing segments give four ends and one crossing.
                for (int i = 0; i < segs.Count; i++) {
                    yield return segs[i][0];
                    yield return segs[i][1];
                    for (int j = i + 1; j < segs.Count; j++) {
                        Point cp = new Point();
                        if (CadCom.intersectionPoint(segs[i][0], segs[i][1], segs[j][0], segs[j][1], ref cp)) {
                            yield return cp;
                        }
                    }
                }
            }
        }

        public void Add(CadElement ce)
        {
            // Only the list changes; selection and command history are left alone.
            items.Add(ce);
        }

        public void Remove(CadElement ce)
        {
            items.Remove(ce);
        }

        /// <summary>
        /// 選択をすべて解除する. 選択リストは新しくするので、コマンドが持っている前のリストは変わらない
        /// </summary>
        public void deselect()
        {
            foreach (CadElement ce in SelectItems) {
                ce.isSelected = false;
                // 階段は選択解除を入力パネルに知らせる
                (ce as CadKaidan)?.deselectedCallback?.Invoke(ce);
            }
            // ListOfPoints is replaced too, so point-move selection is also cleared.
            SelectItems = new List<CadElement>();
            ListOfPoints = new List<PointsOfCadElement>();
        }

        //この要素だけを選択する
        public void setSelect(CadElement ce)
        {
            // Clearing first makes ce the only selected element.
            deselect();
            ce.isSelected = true;
            SelectItems.Add(ce);
        }

        //実行済みのコマンドを履歴に積む. 新しいコマンドでやり直す履歴は消える
        public void pushCommand(ICadCommand cmd)
        {
            commands.Push(cmd);
            // A new action ends the redo chain: undone commands can no longer be redone.
            undoneCommands.Clear();
        }

        //全要素の範囲
        public Rect getBound()
        {
            return getBound(items);
        }

        /// <summary>
        /// 要素の図形の範囲. 図形の無い要素は含めない
        /// </summary>
        public static Rect getBound(List<CadElement> list)
        {
            // Stays Rect.Empty when no element has a shape; Union with an empty rect keeps the
            // other.
            Rect bound = Rect.Empty;
            foreach (CadElement ce in list) {
                Geometry g = ce.getGeometry();
                if (g != null) {
                    bound.Union(g.Bounds);
                }
            }
            return bound;
        }

        /// <summary>
        /// 反転用の範囲. 備品は壁面に寄せて描いた枠で求める
        /// </summary>
        public Rect getBound4Rev(List<CadElement> list)
        {
            Rect bound = Rect.Empty;
            foreach (CadElement ce in list) {
                if (ce is CadBihin bihin) {
                    // Fixtures use the frame from getBoundPoints instead of their geometry; a null
                    // result adds nothing.
                    Point[] pts = bihin.getBoundPoints(this, true);
                    if (pts != null) {
                        foreach (Point p in pts) {
                            bound.Union(p);
                        }
                    }
                    continue;
                }
                Geometry g = ce.getGeometry();
                if (g != null) {
                    bound.Union(g.Bounds);
                }
            }
            return bound;
        }

        /// <summary>
        /// 備品の基準の向き({-1,0,1})を、壁の厚さの半分だけずらす量に直す
        /// </summary>
        /// <param name="location">配置位置</param>
        /// <param name="dirPoint">配置位置から備品の向きに進んだ点</param>
        /// <param name="unitAnchor">基準の向き</param>
        /// <returns>備品の座標系でのずらす量</returns>
        public Point convBihinKijyun(Point location, Point dirPoint, Point unitAnchor)
        {
            // Only the anchor and half the wall thickness are used, e.g. anchor (1,-1) with wall
            // 100 gives (50,-50).
            return new Point(unitAnchor.X * Kabew2, unitAnchor.Y * Kabew2);
        }

        /// <summary>
        /// 角度 angle で p に置く備品の、基準の向きのずらす量(配置中の表示用)
        /// </summary>
        public Point bihinOffset(Point p, double angle, Point unitAnchor)
        {
            // A point 100 units along angle, taken in radians by Math.Cos and Math.Sin.
            Point rot = new Point(p.X + 100 * Math.Cos(angle), p.Y + 100 * Math.Sin(angle));
            return convBihinKijyun(p, rot, unitAnchor);
        }

        /// <summary>
        /// 図形ファイル(.fig、XML)を読む
        /// </summary>
        public static CadFigure Load(string path)
        {
            // UTF-8 without byte order mark; reading or deserialization errors reach the caller.
            using (StreamReader sr = new StreamReader(path, new UTF8Encoding(false))) {
                var xs = new XmlSerializer(typeof(CadFigure));
                return (CadFigure)xs.Deserialize(sr);
            }
        }

        //図面の描画できる要素ごとに処理する
        public static void allDrawableItems(CadFigure f, Action<CadElement> callback)
        {
            allDrawableItems(f.items, callback);
        }

        /// <summary>
        /// 描画できる要素ごとに処理する(グループはグループのまま). 処理中にリストが変わってもよいように写してから回す
        /// </summary>
        public static void allDrawableItems(List<CadElement> list, Action<CadElement> callback)
        {
            // ToList takes a snapshot, so the callback may add or remove items; only top-level
            // ICadDrawable items are visited.
            foreach (CadElement ce in list.Where(x => x is ICadDrawable).ToList()) {
                callback(ce);
            }
        }
    }
}

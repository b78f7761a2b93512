/*
 * Holds the figures of a drawing, one per floor plus figures with floor number 0, together with
 * the CadSetting, and tracks which figure is shown in Figure. getFigure finds a figure by name or
 * appends one. setFigure and setFloors use it to choose the shown floor or keep the floors in
 * step. The selection methods mark the elements they hit and keep Figure.SelectItems in step.
 * Members marked XmlIgnore are runtime state, so XML holds only the figure list and the setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using IxbeZo.Data;
using IxbeZo.Data.Storage;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 図面ドキュメント(階ごとの図面と設定)
    /// </summary>
    [Serializable]
    public class CadDoc
    {
        /// <summary>
        /// 図面データ変更通知
        /// </summary>
        public delegate void CadDataChanged();

        //範囲を広げる余裕
        public static readonly double tolerance = 1.0;
        //壁の白抜き線を壁の線幅より細くする量
        public static readonly double whiteOffset = 20.0;

        //図面データが変わったときに呼ばれる
        [XmlIgnore] public CadDataChanged cadDataChanged;

        //階ごとの図面
        public List<CadFigure> figures = new List<CadFigure>();

        //ドキュメントの設定
        public CadSetting CadSetting { get; set; }

        //表示中の図面
        [XmlIgnore] public CadFigure Figure { get; set; }

        //保存したファイルのパス
        [XmlIgnore] public string SavedFullPath { get; set; }

        //保存済みかどうか
        [XmlIgnore] public bool IsSaved { get; private set; }

        //画像出力中かどうか(床を出力の床の表示 CadSetting.PrintFillStyle で塗る)
        [XmlIgnore] public bool IsImageOutput { get; set; }

        //最初の図面の名前
        private const string DefaultFigureName = "1階";

        //1階の階の番号(floor_list の seq. Basic.defaultFloor と同じ)
        private const int DefaultFloorSeq = 4;

        /// <summary>
        /// XmlSerializer用
        /// </summary>
        public CadDoc()
        {
            // Figure stays null here, so after deserialising, setFigure must run before anything
            // that goes through Figure.
            CadSetting = new CadSetting();
        }

        public CadDoc(CadSetting setting) : this(setting, true)
        {
        }

        /// <summary>
        /// 設定と最初の図面を持ったドキュメントを作る
        /// </summary>
        /// <param name="setting">設定(nullなら既定の設定)</param>
        /// <param name="isCurrent">アプリの現在の設定にするか(表示用の部品ではしない)</param>
        public CadDoc(CadSetting setting, bool isCurrent)
        {
            // A null setting falls back to a new default. isCurrent also publishes the setting to
            // AppStorage, which preview parts such as BihinView skip.
            CadSetting = setting ?? new CadSetting();
            if (isCurrent) {
                AppStorage.Instance.CadSetting = CadSetting;
            }
            // On an empty document this creates the first floor figure, named 1階 with floor number
            // 4.
            setFigure();
        }

        //表示中の図面の選択中の要素
        [XmlIgnore]
        public List<CadElement> SelectItems
        {
            get { return Figure.SelectItems; }
            set { Figure.SelectItems = value; }
        }

        //表示中の図面の番号
        [XmlIgnore]
        public int LastFigure
        {
            // Gives -1 when Figure is not in the list. The setter throws for an index outside the
            // list.
            get { return figures.IndexOf(Figure); }
            set { Figure = figures[value]; }
        }

        //表示中の図面に追加
        public void Add(CadElement ce)
        {
            Figure.Add(ce);
            // Only Add and Insert raise cadDataChanged. Insert goes straight to the item list
            // instead of through Figure.Add.
            cadDataChanged?.Invoke();
        }

        //表示中の図面の index の位置に追加
        public void Insert(int index, CadElement ce)
        {
            Figure.items.Insert(index, ce);
            cadDataChanged?.Invoke();
        }

        /// <summary>
        /// 最初の図面を表示する(無ければ作る)
        /// </summary>
        public void setFigure()
        {
            if (figures.Count == 0) {
                setFigure(DefaultFigureName, DefaultFloorSeq);
                return;
            }
            // Shows the floor with the lowest number, or the first figure if no figure has a floor
            // number.
            Figure = Floors.FirstOrDefault() ?? figures[0];
        }

        /// <summary>
        /// 名前の図面を表示する(無ければ作る)
        /// </summary>
        public void setFigure(string name, int floorSeq = 0)
        {
            Figure = figures[getFigure(name, floorSeq)];
        }

        /// <summary>
        /// 名前の図面の番号(無ければ階の番号 floorSeq で作って末尾に加える)
        /// </summary>
        public int getFigure(string name, int floorSeq = 0)
        {
            // Matches the first figure with that name. An existing figure keeps its nonzero floor
            // number, and a floorSeq of 0 leaves a figure without one.
            int index = figures.FindIndex(x => x.name == name);
            if (index < 0) {
                figures.Add(new CadFigure() { name = name, floorSeq = floorSeq });
                index = figures.Count - 1;
            } else if (figures[index].floorSeq == 0) {
                // 階の番号を持たない図面(番号の無い時に保存した階)は、その階の番号にする
                figures[index].floorSeq = floorSeq;
            }
            return index;
        }

        //階の図面(階の番号の順. 備品・敷地の図面は階の番号が0)
        [XmlIgnore]
        public IEnumerable<CadFigure> Floors
        {
            // Evaluated on each access, so it reflects the current list. OrderBy is stable, so
            // figures with equal numbers keep their list order.
            get { return figures.Where(x => x.floorSeq > 0).OrderBy(x => x.floorSeq); }
        }

        /// <summary>
        /// 階の番号(floor_list の seq. 地下3階が1、1階が4)の図面名
        /// </summary>
        public static string FloorName(int floorSeq)
        {
            // Example: 4 gives kai 0 and 1階, 6 gives 3階, and 1 gives kai -3 and 地下3階.
            int kai = floorSeq - DefaultFloorSeq;
            return (kai < 0 ? "地下" + (-kai) : (kai + 1).ToString()) + "階";
        }

        /// <summary>
        /// 階設定の結果を図面に当てる. 使う階(Available が1)は無ければ加え、使わない階は除く.
        /// 使う階が無ければ何もしない. 表示中の階が除かれたら最初の階を表示する
        /// </summary>
        public void setFloors(IEnumerable<FloorList> floorLists)
        {
            if (!floorLists.Any(x => x.Available == 1)) {
                return;
            }
            foreach (FloorList f in floorLists) {
                if (f.Available == 1) {
                    // Lookup is by the generated name, so an existing floor keeps its elements.
                    // Removal is by number, so every figure with an unused number is removed.
                    getFigure(FloorName(f.Seq), f.Seq);
                } else {
                    figures.RemoveAll(x => x.floorSeq == f.Seq);
                }
            }
            if (!figures.Contains(Figure)) {
                // When the shown figure was removed, the floor with the lowest number is shown
                // instead.
                Figure = Floors.First();
            }
        }

        /// <summary>
        /// 位置で要素を選択. 上に描く要素(後ろの要素)から探す
        /// </summary>
        /// <param name="po">位置</param>
        /// <param name="tol">許容範囲</param>
        /// <param name="addMode">今の選択に加えるか</param>
        /// <returns>要素があったか</returns>
        public bool setSelect(Point po, double tol, bool addMode)
        {
            if (!addMode) {
                Figure.deselect();
            }
            // LastOrDefault picks the last visible element in list order that reports a hit, which
            // is the one drawn on top. Only one element is selected per click. Without addMode,
            // the old selection is already cleared even when nothing is hit.
            CadElement hit = Figure.items.LastOrDefault(x => x.visible && x.Select(po, tol));
            if (hit == null) {
                return false;
            }
            hit.isSelected = true;
            // Prevents duplicates when addMode selects an element that is already selected.
            if (!Figure.SelectItems.Contains(hit)) {
                Figure.SelectItems.Add(hit);
            }
            return true;
        }

        /// <summary>
        /// 矩形(許容範囲だけ広げる)の中に収まる要素を選択
        /// </summary>
        public void setSelect(Rect r, double tol, bool addMode)
        {
            if (!addMode) {
                Figure.deselect();
            }
            Rect area = r;
            // Rect is a struct, so inflating the copy leaves r unchanged; for example,
            // (0,0,100,100) with tol 5 becomes (-5,-5,110,110). Elements are picked only when
            // their whole geometry bounds lie inside. Hidden elements and elements with no
            // geometry are skipped.
            area.Inflate(tol, tol);
            foreach (CadElement ce in Figure.items) {
                Geometry g = ce.visible ? ce.getGeometry() : null;
                if (g != null && area.Contains(g.Bounds)) {
                    ce.isSelected = true;
                    if (!Figure.SelectItems.Contains(ce)) {
                        Figure.SelectItems.Add(ce);
                    }
                }
            }
        }

        //要素の範囲
        public Rect getBound(List<CadElement> list)
        {
            return CadFigure.getBound(list);
        }

        //保存済みにする
        public void SetSavedFlag()
        {
            IsSaved = true;
        }
    }
}

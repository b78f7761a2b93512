/*
 * A room is a group of a floor CadDraws, tagged floor and also carrying the wall attributes, and a
 * CadText room name. modified syncs the name's visibility and default text and widens drawLayer to
 * cover every item's layer. Each draw pass recomputes the floor-area text from the floor geometry
 * and module before the group draws its items. The static helpers fill in CadDrawAttr for walls
 * and for floor fill, hatch, image and tatami.
 */
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using System;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 部屋. 床(壁の属性も持つCadDraws)と部屋名(CadText)のグループで、ばらせない.
    /// </summary>
    [Serializable]
    public class CadRoom : CadGroup, ICadText, ICadQuark
    {
        // CadElementのタグ
        public const string TagFloor = "floor";
        public const string TagName = "name";

        //部屋名
        [XmlIgnore] public string baseName;

        [XmlAttribute] public string BaseName { get => baseName; set => baseName = value; }

        //壁の種類
        [XmlAttribute] public KabeType kabeType = KabeType.Kabe;

        //モジュール(寸法の基準)
        [XmlAttribute] public double module;

        //床の色の不透明度(0～1)
        [XmlAttribute] public double Opacity = 1.0;

        //床のグラデーション
        [XmlAttribute] public GradationStyleType FloorGradStyle = GradationStyleType.Non;

        //部屋名を表示するか
        [XmlAttribute] public bool VisibleName = true;

        //部屋名の表示形式
        [XmlAttribute] public HeyaNameType displayForm;

        public CadRoom()
        {
            drawLayer = CadFigure.Layer.Floor;
            selectLayer = drawLayer;
        }

        public override CadElement clone()
        {
            CadRoom c = new CadRoom();
            copyTo(c);
            // Items are deep-copied as in CadGroup, then the room's own fields are copied.
            c.Items = Items.Select(x => x.clone()).ToList();
            c.baseName = baseName;
            c.kabeType = kabeType;
            c.module = module;
            c.Opacity = Opacity;
            c.FloorGradStyle = FloorGradStyle;
            c.VisibleName = VisibleName;
            c.displayForm = displayForm;
            return c;
        }

        //床を求める
        public CadDraws getFloor()
        {
            // Only a CadDraws tagged floor counts; it returns null when there is none.
            return (CadDraws)Items.FirstOrDefault(x => x is CadDraws && x.tag == TagFloor);
        }

        //壁の属性を持つ図形を求める(床が壁の属性も持つ)
        public CadDraws getKabe()
        {
            // The wall part is found by its Wall layer attribute, not by tag.
            return (CadDraws)Items.FirstOrDefault(x => x is CadDraws draws && draws.getLayerAttr(CadFigure.Layer.Wall) != null);
        }

        //部屋名の文字を求める(まだないときは作って加える)
        public CadText getName()
        {
            // Takes the first CadText whatever its tag. If none exists it adds one, so even the
            // draw passes can add an item to Items.
            CadText name = (CadText)Items.FirstOrDefault(x => x is CadText);
            if (name == null) {
                name = new CadText() { tag = TagName };
                Items.Add(name);
            }
            return name;
        }

        //部屋の形(床の形、床がないときはnull)
        public CadGeometry getCadGeometry()
        {
            return getFloor()?.geo;
        }

        /// <summary>
        /// 変更後に部屋を作り直す. 描くレイヤーを各部の合計にし、部屋名の表示と文字をそろえる.
        /// </summary>
        public override void modified()
        {
            CadText name = getName();
            name.visible = VisibleName && displayForm != HeyaNameType.Hidden;
            // Fills in baseName only when both plain and rich text are empty, so edited name text
            // is kept.
            if (string.IsNullOrEmpty(name.Text) && string.IsNullOrEmpty(name.RichText)) {
                name.Text = baseName;
            }
            // Starting from Floor keeps the room on the floor layer even with no items.
            drawLayer = Items.Aggregate(CadFigure.Layer.Floor, (layer, x) => layer | x.drawLayer);
        }

        //鏡映(反転)すると床の形の向きが逆になるので、時計回りに戻す
        public override void transform(Matrix mt)
        {
            base.transform(mt);
            // getCadGeometry is null without a floor, and then nothing is reversed.
            if (mt.Determinant < 0) getCadGeometry()?.reverse();
        }

        //部屋名の面積を図面の単位で求めてから描く
        public override void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            setAreaText(doc);
            base.draw(dc, mag, layer, doc);
        }

        public override void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            setAreaText(doc);
            base.drawGray(dc, mag, layer, doc);
        }

        //部屋名の文字に床の面積を渡す
        private void setAreaText(CadDoc doc)
        {
            CadGeometry geo = getCadGeometry();
            // Uses the absolute area because the sign follows the outline direction.
            // doc.CadSetting must be set; with no floor the area text becomes null.
            getName().AreaText = geo == null ? null : doc.CadSetting.RoomUnit.AreaText(Math.Abs(geo.area()), module);
        }

        //フィルタをする番号は床と同じ(部屋名も部屋として扱う)
        public override int getFilterType(CadFigure.Layer layer)
        {
            // Falls back to the Heya bit when the room has no floor.
            return getFloor()?.getFilterType(layer) ?? FilterType.Heya.MaskBit();
        }

        /// <summary>
        /// 部屋の壁の属性を壁の種類から作る(壁の太さと色は設定から).
        /// 手摺は細い二重線、間仕切線は破線、壁なし(None)以外は黒い線の上に細い白い線の壁.
        /// </summary>
        public static void MakeWallAttr(CadDraws floor, KabeType type)
        {
            // Width and colour come from the application's stored settings, not from the document.
            CadSetting setting = AppStorage.Instance.CadSetting;
            double width = setting.KabeSize;
            switch (type) {
            case KabeType.None:
                return;
            case KabeType.Tesuri:
                // A handrail halves the width, then uses the same black-and-white pair as a normal
                // wall.
                width /= 2;
                break;
            case KabeType.Dash:
                // A partition line sets only the Wall layer, with a fixed pen size of 10 and dash
                // 3, and gets no white inner line.
                floor.setAttr(CadFigure.Layer.Wall, new CadDrawAttr() {
                    PenSize = 10,
                    color = CommonUtils.GetColor(setting.KabeColor),
                    selectedPenDash = 3,
                    join = PenLineJoin.Round
                });
                return;
            }
            floor.setAttr(CadFigure.Layer.Wall, new CadDrawAttr() {
                PenSize = width,
                color = CommonUtils.GetColor(setting.KabeColor),
                join = PenLineJoin.Miter
            });
            floor.setAttr(CadFigure.Layer.Wall_White, new CadDrawAttr() {
                PenSize = width - CadDoc.whiteOffset,
                color = Colors.White,
                fillColor = Colors.White,
                join = PenLineJoin.Miter
            });
        }

        //床の塗り(色、不透明度、グラデーション)を設定する. 床は線を引かない
        public static void setYuka(CadDrawAttr attr, Color color, double opacity, GradationStyleType grad)
        {
            attr.isFill = true;
            attr.fillColor = color;
            attr.opacity = opacity;
            attr.PenSize = 0;
            // Non removes any gradation; other styles replace it with a new one in that direction.
            attr.gradation = grad == GradationStyleType.Non ? null : new CadGradation() { Direction = grad };
        }

        //床のハッチを設定する(色番号 0=個別色(黒)、1=黒、2=白、3=赤)
        public static void setHatch(CadDrawAttr attr, HatchingStyleType style, int colorIndex)
        {
            // Replaces any existing hatching. The colour is set to black, and colorIndex is stored
            // separately.
            attr.hatching = new CadHatching() {
                color = Colors.Black,
                HatchStyle = style,
                SelectedHatchColor = colorIndex
            };
        }

        //床の画像を設定する
        public static void setImage(CadDrawAttr attr, string imageName)
        {
            attr.imageName = imageName;
        }

        //床を畳にする
        public static void setTatami(CadDrawAttr attr)
        {
            // Keeps an existing hatching and changes only its style.
            attr.hatching ??= new CadHatching() { color = Colors.Black };
            attr.hatching.HatchStyle = HatchingStyleType.Tatami;
        }
    }
}

/*
 * Collects the CAD program's drawing and print settings as XML attributes and elements. The
 * constructor runs Initialize, which mixes fixed defaults with values read from the stored user
 * settings through null-conditional access. A deserialized instance therefore keeps these defaults
 * for anything the XML leaves out.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using IxbeZo.Data.Storage;
using IxbeZo.Properties;
using IxbeZo.Constants;
using IxbeZo.Utils;

namespace IxbeZo.CadLib
{
    // CADソフト設定
    [System.Serializable]
    public class CadSetting
    {
        // 部屋床種別
        [XmlAttribute("roomFloorStyle")]
        public int RoomFloorStyle { get; set; }
        // モジュール
        [XmlAttribute("module")]
        public double Module { get; set; }
        // 部屋リスト順序
        [XmlAttribute("roomListSeq")]
        public int RoomListSeq { get; set; }
        // 部屋名表示サイズ
        [XmlAttribute("roomNameSize")]
        public int RoomNameSize { get; set; }
        // 部屋表示単位
        [XmlAttribute("roomUnit")]
        public int RoomUnit { get; set; }
        // 通芯番号設定
        [XmlAttribute("gridNumber")]
        public int GridNumber { get; set; }
        // 通芯記号リスト
        [XmlArray("gridNumberList")]
        [XmlArrayItem("grid")]
        public List<string> GridNumberList { get; set; }
        // 寸法線自動作成
        [XmlAttribute("autoDimensions")]
        public bool AutoDimensions { get; set; }
        // 下敷きを表示する
        [XmlAttribute("showSketch")]
        public bool ShowSketch { get; set; }
        // 下敷きの濃淡
        [XmlAttribute("sketchShade")]
        public int SketchShade { get; set; }
        // 文字フォント
        [XmlElement("stringFont")]
        public CadFont StringFont { get; set; }
        // 部屋名フォント
        [XmlElement("roomFont")]
        public CadFont RoomFont { get; set; }
        // ピッチ
        [XmlAttribute("picthSize")]
        public int PitchSize { get; set; }
        // 最近表示色リスト
        [XmlArray("recentColors")]
        [XmlArrayItem("color")]
        public List<string> RecentColors { get; set; }
        // 壁サイズ
        [XmlAttribute("kabeSize")]
        public double KabeSize { get; set; }
        // 壁色
        [XmlAttribute("kabeColor")]
        public string KabeColor { get; set; }
        // 自動グリッド種別
        [XmlAttribute("AutoGrdStyle")]
        public int AutoGrdStyle { get; set; }
        // 印刷塗りつぶし種別
        [XmlAttribute("printFillStyle")]
        public int PrintFillStyle { get; set; }
        // 床ハッチング設定
        [XmlAttribute("printFloorPattern")]
        public bool PrintFloorPattern { get; set; }
        // 畳を表示する
        [XmlAttribute("printTatami")]
        public bool PrintTatami { get; set; }
        // 出力効果
        [XmlAttribute("printEffect")]
        public int PrintEffect { get; set; }

        public CadSetting()
        {
            // Defaults are set before deserialization fills the attributes, so any missing
            // attribute keeps its default.
            Initialize();
        }

        public void Initialize()
        {
            RoomFloorStyle = 0;
            // Uses 1000 when Settings.Default is null, and the user's module value otherwise.
            Module = Settings.Default?.User_ModuleDefaultValue ?? 1000;
            // When no user setting is available, default here is 0 for an int.
            RoomListSeq = SettingsStorage.Instance?.UserSetting?.Room_list_seq ?? default;
            RoomNameSize = 0;
            RoomUnit = SettingsStorage.Instance?.UserSetting?.Room_unit ?? 0;
            GridNumber = 1;
            // Both lists start empty rather than null, so callers can add to them without
            // checking.
            GridNumberList = new List<string>();
            AutoDimensions = false;
            ShowSketch = true;
            SketchShade = 3;
            // Both fonts get the fixed Initialize defaults, not the room font from
            // InitializeGlobal. They are separate instances, so editing one leaves the other
            // alone.
            StringFont = new CadFont();
            RoomFont = new CadFont();
            // Falls back to 200, the setting table's default pitch, when stored user settings are missing.
            PitchSize = SettingsStorage.Instance?.UserSetting?.Room_pitch ?? 200;
            // Stores the string form of CommonUtils.GetColor's result for the user's wall colour
            // setting.
            KabeColor = CommonUtils.GetColor(SettingsStorage.Instance?.UserSetting?.Room_kabe_color).ToString();
            KabeSize = 120;
            RecentColors = new List<string>();
            AutoGrdStyle = SettingsStorage.Instance?.UserSetting?.Auto_grad_style ?? 1;
            PrintFillStyle = 1;
            PrintFloorPattern = true;
            PrintTatami = true;
            PrintEffect = 0;
        }
    };
};

/*
 * Loads a drawing from a legacy binary file into public record arrays and renders part of it onto
 * a WPF DrawingContext. ZumenLoad walks the bytes as sections, each a short tag followed by a
 * body, and the tag chooses which arrays get filled; tag 37 hands off to LoadCadBlock, which fills
 * gCad. Drawing follows gDrawLinks roots into gDraws, whose entries form doubly linked lists
 * through nextLink and prevLink ending at -1. Each entry's masked drawType picks a renderer and
 * its infoIndex selects a record. ZumenLoad must run before any drawing method, since they index
 * these arrays directly.
 */
using IxbeZo.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// ZumenLoad fills the inherited buf and resets bpos, then reads only through the inherited
    /// get* methods, so the order of those calls must match the file layout exactly; one read out
    /// of order shifts every section after it.
    /// </summary>
    internal class OldZumen : ESZFile
    {
        /// <summary>
        /// Root folder for pattern files: GetBihinPatternPath combines it with a fixed subfolder
        /// name and rejects any resolved path that leaves that subfolder.
        /// </summary>
        public const string DATA_PATH = @"\\fileserver.example\Program\MadoriPremium";

        // ★データレイアウト
        //	４バイト毎の要素（最大２０個）番号順にアクセスの事！
        //		[0]		０：			gSekkeiGaiyo		設計概要
        //		[1]		１：			gDrawGL				描画リンク
        //		[2]		２：			gRoom				部屋データ
        //		[3]		３：			gYane				屋根データ
        //		[4]		４：			gTateguMaisu		建具枚数
        //		[5]		５：			gNokiLink			軒データ
        //		[6]		６：			gDraw				全描画用データ
        //		[7]		７：			gBihin				備品データ
        //		[8]		５０：			gKabe				壁データ
        //		[8]		９：			gDouma				胴間データ
        //		[9]		１０：			gEntotu				縁側データ
        //		[8]		２５：			gKaidan				階段データ
        //		[10]	１３：			gOvalGridLayer		寸法・グリッド
        //		[10]	３１：			gMapList			マップリスト
        public int gKabeW;
        /// <summary>
        /// gKabeW is the wall pen width in DrawRoomKabe, DrawData and DrawTategu, and gKabeW2 is an
        /// inset or offset in DrawTategu and DrawData. Neither is assigned in this class, so both
        /// stay 0 unless a caller sets them before drawing. DrawTategu's arc radius equals its
        /// inset opening length only when gKabeW2 is half of gKabeW.
        /// </summary>
        public int gKabeW2;
        /// <summary>
        /// Replaced by the tag 0 section through getLongArray by ref; the 21-entry array is only
        /// what the field holds before that.
        /// </summary>
        public int[] fileMap = new int[21];
        /// <summary>
        /// Null until tag 20 allocates cnt + 1 entries and fills them; tag 41 reads entry 23 as a
        /// jump target, so a tag 20 with cnt of at least 23 has to come first.
        /// </summary>
        public int[] fileMap2;

        /// <summary>
        /// Filled by tag 27 directly, or by tags 8 and 26, which read older layouts and copy fixed
        /// counts of entries into it.
        /// </summary>
        public SekkeiGaiyoType SekkeiGaiyo = new SekkeiGaiyoType();
        /// <summary>
        /// Set only by tag 17. It starts at 0, so until that tag is read every version check in
        /// ZumenLoad treats the file as older than 18, which turns on duplicate-tag detection and
        /// makes any negative tag end the load. It also decides how tag 60 is laid out.
        /// </summary>
        public short gDataVersion;

        // ★描画データ
        public DrawLinkRec[] gDrawLinks = new DrawLinkRec[15];
        /// <summary>
        /// Read by tag 13 as gGridLayerCount + 1 records.
        /// </summary>
        public GridRec[] gGridLayer;
        /// <summary>
        /// Read from the tag 13 header; the layer array holds one more entry than this value.
        /// </summary>
        public short gGridLayerCount;
        public short gGridLayerMax;
        /// <summary>
        /// Clamped after tag 13: a value not below gGridLayerCount is reset to 0, so a count of 3
        /// with a stored current layer of 5 gives 0.
        /// </summary>
        public short gCurGridLayer;
        /// <summary>
        /// Every drawable element. Entries are chained into lists by index through nextLink and
        /// prevLink, with -1 ending a chain, and each list starts at a gDrawLinks[..].root. point
        /// holds pointCount coordinates, and infoIndex points into the record array that matches
        /// drawType.
        /// </summary>
        public DrawRec[] gDraws;
        /// <summary>
        /// Highest valid index, read by tag 6; gDraws is sized gDrawMax + 1.
        /// </summary>
        public short gDrawMax;

        // ★現行データの描画
        // 部屋
        public RoomRec[] gRoomRec;
        /// <summary>
        /// Header read ahead of the room records: iMax + 1 slots are allocated and, when iMax is
        /// not 0, all of them are read. iCount serves elsewhere as the number of live entries, as
        /// in the tategu and bihin conversions and GetBihinBlockIndex. The other ...Dim fields
        /// follow the same rule.
        /// </summary>
        public FileTempRec gRoomRecDim;
        // 屋根
        public YaneRec[] gYaneRec;
        public FileTempRec gYaneRecDim;
        public NYaneRec[] gNYaneRec;

        // 建具
        public TateguRec[] gTateguRec;
        public FileTempRec gTateguRecDim;
        // 軒
        public NokiRec[] gNokiRec;
        public FileTempRec gNokiRecDim;
        // 備品
        public BihinRec[] gBihinRec;
        public FileTempRec gBihinRecDim;
        // 胴間
        public DoumaRec[] gDoumaRec;
        public FileTempRec gDoumaRecDim;
        // 縁側
        public EntotuRec[] gEntotuRec;
        public FileTempRec gEntotuRecDim;
        // 天窓
        public RoofWindRec[] gRoofWindRec;
        public FileTempRec gRoofWindRecDim;

        // 壁
        public KabeRec[] gKabeRec;
        public FileTempRec gKabeRecDim;

        // 基本軒
        public NokiBaseRec[] gNokiBaseRec;
        public FileTempRec gNokiBaseRecDim;
        public NNokiBaseRec[] gNNokiBaseRec;

        // 階段
        public KaidanRec[] gKaidanRec;
        public FileTempRec gKaidanRecDim;

        // 備品3D
        public Bihin3DRec[] gBihin3DRec;
        public FileTempRec gBihin3DRecDim;

        // オブジェクト3D
        public Obj3DRec[] gObj3DRec;
        public FileTempRec gObj3DRecDim;

        // 補助線
        public HojyoRec[] gHojyo;
        public FileTempRec gHojyoDim;

        // 備品ブロック
        public BihinBlockRec[] gBihinBlockRec;
        public FileTempRec gBihinBlockRecDim;

        // Z線
        public ZLineRec[] gZLineRec;
        public FileTempRec gZLineRecDim;

        // 寸法
        public SunpouRec[] gSunpouRec;
        public FileTempRec gSunpouRecDim;

        /// <summary>
        /// Read by tag 67 as count + 1 records; with a count of 0 the single slot is left null.
        /// </summary>
        public NKaidanRec[] gNKaidanRec;

        public FileTempRec ftrec = new FileTempRec();

        // CADブロック
        public ESCadBlock gCad = new ESCadBlock();

        /// <summary>
        /// Read by tag 31 as count + 1 strings.
        /// </summary>
        public string[] gMaps;


        // test
        ESCad test_esp = new ESCad();


        /// <summary>
        /// Fills all 15 gDrawLinks slots so the link table holds objects even when a file has
        /// neither a tag 1 nor a tag 33 section.
        /// </summary>
        public OldZumen()
        {
            for (int i = 0; i < gDrawLinks.Length; i++)
            {
                gDrawLinks[i] = new DrawLinkRec();
            }
        }

        // 配列読み込み
        void getUserStructArray<Type>(Type[] obj) where Type : new()
        {
            // Replaces every slot with a fresh instance and reads into it, so exactly obj.Length
            // records are consumed. Callers size the array first, usually to iMax + 1, and any
            // earlier contents are dropped.
            for (int n = 0; n < obj.Length; n++)
            {
                obj[n] = new Type();
                getUserStruct(obj[n]);
            }
        }

        // V2.0.0以前図面データ読み込み
        public bool ZumenLoad(string FileName)
        {
            // One flag per tag below 20, used only while gDataVersion is below 18. Seeing the same
            // tag twice, such as a second tag 2, ends the loop with whatever has been read so far.
            bool[] procFlag = new bool[20];

            bool procStop = false;
            // The whole file is read at once and bpos restarts at 0; a missing or unreadable file
            // throws from File.ReadAllBytes, and nothing here catches it.
            buf = File.ReadAllBytes(FileName);
            bpos = 0;
            // Stops at the end of buf, when a negative tag sets procStop, or on a break from the
            // version-gated checks. A tag with no branch reads nothing more, so the next short is
            // taken as the following tag.
            while ((bpos < buf.Length) && !procStop)
            {
                short ty = getInteger();

                // For files older than version 18, including any read before tag 17, a negative
                // tag ends the loop at once, before the negative-tag branches below are reached.
                if (gDataVersion < 18)
                {
                    if (ty < 0)
                    {
                        break;
                    }
                    // Keeps the index inside procFlag; tags 20 and above are never checked for
                    // repeats.
                    if (ty < 20)
                    {
                        if (procFlag[ty])
                        {
                            break;
                        }
                        else
                        {
                            procFlag[ty] = true;
                        }
                    }
                }

                if (ty == 0)
                {
                    // Tag 0: fileMap is passed by ref, so it may come back as a different array
                    // from the one the field started with.
                    getLongArray(ref fileMap);
                }
                else if (ty == 8)
                {
                    // 設計概要

                    SekkeiGaiyoType_v4 sko = new SekkeiGaiyoType_v4();
                    // Tag 8 reads the v4 layout and copies entries with inclusive bounds: 14
                    // TextGaiyo, 7 TextSiyou, 9 Textgaibu and 3 TateguWaku. The first three
                    // TextBorder entries are set to 0 rather than copied, so values from an
                    // earlier section do not survive.
                    getUserStruct(sko);
                    for (int n = 0; n <= 13; n++)
                    {
                        SekkeiGaiyo.TextGaiyo[n] = sko.TextGaiyo[n];
                    }
                    for (int n = 0; n <= 6; n++)
                    {
                        SekkeiGaiyo.TextSiyou[n] = sko.TextSiyou[n];
                    }
                    for (int n = 0; n <= 8; n++)
                    {
                        SekkeiGaiyo.Textgaibu[n] = sko.Textgaibu[n];
                    }
                    for (int n = 0; n <= 2; n++)
                    {
                        SekkeiGaiyo.TateguWaku[n] = sko.TateguWaku[n];
                    }
                    for (int n = 0; n <= 2; n++)
                    {
                        SekkeiGaiyo.TextBorder[n] = 0;
                    }
                }
                else if (ty == 26)
                {
                    // 設計概要
                    SekkeiGaiyoType_v8 sko = new SekkeiGaiyoType_v8();
                    // Tag 26 repeats the tag 8 copy from the v8 layout, this time copying the
                    // first three TextBorder entries as well.
                    getUserStruct(sko);
                    for (int n = 0; n <= 13; n++)
                    {
                        SekkeiGaiyo.TextGaiyo[n] = sko.TextGaiyo[n];
                    }
                    for (int n = 0; n <= 6; n++)
                    {
                        SekkeiGaiyo.TextSiyou[n] = sko.TextSiyou[n];
                    }
                    for (int n = 0; n <= 8; n++)
                    {
                        SekkeiGaiyo.Textgaibu[n] = sko.Textgaibu[n];
                    }
                    for (int n = 0; n <= 2; n++)
                    {
                        SekkeiGaiyo.TateguWaku[n] = sko.TateguWaku[n];
                    }
                    for (int n = 0; n <= 2; n++)
                    {
                        SekkeiGaiyo.TextBorder[n] = sko.TextBorder[n];
                    }
                }
                else if (ty == 27)
                {
                    // Tag 27 reads straight into SekkeiGaiyo with no conversion.
                    getUserStruct(SekkeiGaiyo);
                }
                else if (ty == 1)
                {
                    // 描画リンク
                    DrawLinkRec[] gdlTmp = new DrawLinkRec[16];
                    // Tag 1 reads a 16-entry link table but keeps only the first 15, so gDrawLinks
                    // keeps its 15 slots and the 16th entry read is dropped.
                    getUserStruct(gdlTmp);
                    for (int n = 0; n < 15; n++)
                    {
                        gDrawLinks[n] = gdlTmp[n];
                    }
                }
                else if (ty == 2) // 部屋データ
                {
                    gRoomRecDim = new FileTempRec();
                    getUserStruct(gRoomRecDim);
                    // Room section: iMax + 1 slots are made. When iMax is 0 no record is read and
                    // the one slot stays null; otherwise every slot is read, so an iMax of 3 reads
                    // four records. Most record sections below repeat this header-then-array
                    // pattern.
                    gRoomRec = new RoomRec[gRoomRecDim.iMax + 1];
                    if (gRoomRecDim.iMax != 0)
                    {
                        for (int n = 0, n_ = gRoomRec.Length - 1; n <= n_; n++)
                        {
                            gRoomRec[n] = new RoomRec();
                            getUserStruct(gRoomRec[n]);
                        }
                    }
                }
                else if (ty == 3) // 屋根
                {
                    gYaneRecDim = new FileTempRec();
                    getUserStruct(gYaneRecDim);
                    gYaneRec = new YaneRec[gYaneRecDim.iMax + 1];
                    if (gYaneRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gYaneRec.Length; n++)
                        {
                            gYaneRec[n] = new YaneRec();
                            getUserStruct(gYaneRec[n]);
                        }
                    }
                }
                else if (ty == 4)
                {
                    // 建具
                    gTateguRecDim = new FileTempRec();
                    getUserStruct(gTateguRecDim);
                    // Tag 4 reads the older v13 layout into a temporary array, then converts only
                    // the first iCount entries into gTateguRec; slots from iCount up to iMax stay
                    // null.
                    TateguRec_v13[] gTateguRec_v13 = new TateguRec_v13[gTateguRecDim.iMax + 1];
                    if (gTateguRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gTateguRec_v13.Length; n++)
                        {
                            gTateguRec_v13[n] = new TateguRec_v13();
                            getUserStruct(gTateguRec_v13[n]);
                        }
                    }
                    gTateguRec = new TateguRec[gTateguRecDim.iMax + 1];
                    for (int n = 0; n < gTateguRecDim.iCount; n++)
                    {
                        gTateguRec[n] = new TateguRec();
                        gTateguRec[n].DrawIndex = gTateguRec_v13[n].DrawIndex;
                        gTateguRec[n].type = gTateguRec_v13[n].type;
                        gTateguRec[n].maisu = gTateguRec_v13[n].maisu;
                        gTateguRec[n].width = gTateguRec_v13[n].width;
                        gTateguRec[n].kinzoku = gTateguRec_v13[n].kinzoku;
                        gTateguRec[n].Flag = gTateguRec_v13[n].Flag;
                        gTateguRec[n].mappingName = gTateguRec_v13[n].mappingName;
                        gTateguRec[n].corner = gTateguRec_v13[n].corner;
                        gTateguRec[n].sagari = gTateguRec_v13[n].sagari;
                        gTateguRec[n].SheetID = gTateguRec_v13[n].SheetID;
                        gTateguRec[n].height = gTateguRec_v13[n].height;
                        gTateguRec[n].sheetCopyFlag = gTateguRec_v13[n].sheetCopyFlag;
                        // kosyou is set to an empty string only for records with a positive
                        // SheetID; other records keep the value a new TateguRec starts with.
                        if (gTateguRec[n].SheetID > 0)
                        {
                            gTateguRec[n].kosyou = "";
                        }
                    }
                }
                else if (ty == 5) // 軒
                {
                    gNokiRecDim = new FileTempRec();
                    getUserStruct(gNokiRecDim);
                    gNokiRec = new NokiRec[gNokiRecDim.iMax + 1];
                    if (gNokiRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gNokiRec.Length; n++)
                        {
                            gNokiRec[n] = new NokiRec();
                            getUserStruct(gNokiRec[n]);
                        }
                    }
                }
                else if (ty == 7) // 備品
                {
                    gBihinRecDim = new FileTempRec();
                    getUserStruct(gBihinRecDim);
                    // Tag 7 reads the older v8 layout and carries over only DrawIndex,
                    // sheetCopyFlag and SheetID for the first iCount entries; every other field of
                    // each new BihinRec keeps its starting value.
                    bihinRec_v8[] gBihinRec_v8 = new bihinRec_v8[gBihinRecDim.iMax + 1];
                    if (gBihinRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gBihinRec_v8.Length; n++)
                        {
                            gBihinRec_v8[n] = new bihinRec_v8();
                            getUserStruct(gBihinRec_v8[n]);
                        }
                    }
                    gBihinRec = new BihinRec[gBihinRecDim.iMax + 1];
                    for (int n = 0; n < gBihinRecDim.iCount; n++)
                    {
                        gBihinRec[n] = new BihinRec();
                        gBihinRec[n].DrawIndex = gBihinRec_v8[n].DrawIndex;
                        gBihinRec[n].sheetCopyFlag = gBihinRec_v8[n].sheetCopyFlag;
                        gBihinRec[n].SheetID = gBihinRec_v8[n].SheetID;
                    }
                }
                else if (ty == 9)
                {
                    // 胴間孫庇
                    gDoumaRecDim = new FileTempRec();
                    getUserStruct(gDoumaRecDim);
                    gDoumaRec = new DoumaRec[gDoumaRecDim.iMax + 1];
                    if (gDoumaRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gDoumaRec.Length; n++)
                        {
                            gDoumaRec[n] = new DoumaRec();
                            getUserStruct(gDoumaRec[n]);
                        }
                    }
                }
                else if (ty == 10)
                {
                    // 縁側
                    gEntotuRecDim = new FileTempRec();
                    getUserStruct(gEntotuRecDim);
                    gEntotuRec = new EntotuRec[gEntotuRecDim.iMax + 1];
                    if (gEntotuRecDim.iMax != 0)
                    {
                        // getUserStructArray creates and reads every slot, with the same effect as
                        // the explicit loops in the other sections.
                        getUserStructArray(gEntotuRec);
                    }
                }
                else if (ty == 11)
                {
                    gRoofWindRecDim = new FileTempRec();
                    getUserStruct(gRoofWindRecDim);
                    gRoofWindRec = new RoofWindRec[gRoofWindRecDim.iMax + 1];
                    if (gRoofWindRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gRoofWindRec.Length; n++)
                        {
                            gRoofWindRec[n] = new RoofWindRec();
                            getUserStruct(gRoofWindRec[n]);
                        }
                    }
                }
                else if (ty == 50)
                {
                    // 壁
                    gKabeRecDim = new FileTempRec();
                    getUserStruct(gKabeRecDim);
                    gKabeRec = new KabeRec[gKabeRecDim.iMax + 1];
                    if (gKabeRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gKabeRec.Length; n++)
                        {
                            gKabeRec[n] = new KabeRec();
                            getUserStruct(gKabeRec[n]);
                        }
                    }
                }
                else if (ty == 25)
                {
                    gKaidanRecDim = new FileTempRec();
                    getUserStruct(gKaidanRecDim);
                    gKaidanRec = new KaidanRec[gKaidanRecDim.iMax + 1];
                    if (gKaidanRecDim.iMax != 0)
                    {
                        getUserStructArray(gKaidanRec);
                    }
                }
                else if (ty == 32)
                {
                    // 基本軒
                    gNokiBaseRecDim = new FileTempRec();
                    getUserStruct(gNokiBaseRecDim);
                    gNokiBaseRec = new NokiBaseRec[gNokiBaseRecDim.iMax + 1];
                    if (gNokiBaseRecDim.iMax != 0)
                    {
                        getUserStructArray(gNokiBaseRec);
                    }
                }
                else if (ty == 29)
                {
                    // Tag 29 reads the current layout directly and replaces anything tag 7 stored,
                    // gBihinRecDim included.
                    gBihinRecDim = new FileTempRec();
                    getUserStruct(gBihinRecDim);
                    gBihinRec = new BihinRec[gBihinRecDim.iMax + 1];
                    if (gBihinRecDim.iMax != 0)
                    {
                        for (int n = 0; n < gBihinRec.Length; n++)
                        {
                            gBihinRec[n] = new BihinRec();
                            getUserStruct(gBihinRec[n]);
                        }
                    }
                }
                else if (ty == 35)
                {
                    // Tag 35 reads the current layout for the same arrays as tag 4 and likewise
                    // replaces gTateguRecDim and gTateguRec.
                    gTateguRecDim = new FileTempRec();
                    getUserStruct(gTateguRecDim);
                    gTateguRec = new TateguRec[gTateguRecDim.iMax + 1];
                    if (gTateguRecDim.iMax != 0)
                    {
                        getUserStructArray(gTateguRec);
                    }
                }
                else if (ty == 33)
                {
                    // 描画リンク
                    short last = getInteger();
                    // Tag 33 holds a count-prefixed link table: last is the highest index, so last
                    // + 1 entries are read.
                    gDrawLinks = new DrawLinkRec[last + 1];
                    getUserStructArray(gDrawLinks);
                    // Keeps what was read and grows the array to at least 16. Slots after last
                    // become empty lists with root -1, which the list walkers treat as nothing to
                    // draw. For example, a last of 10 reads 11 entries and fills slots 11 to 15 as
                    // empty; with last at 15 or more nothing is padded.
                    Array.Resize(ref gDrawLinks, Math.Max(last + 1, 16));
                    for (int n = last + 1; n <= 15; n++)
                    {
                        gDrawLinks[n] = new DrawLinkRec();
                        gDrawLinks[n].Count = 0;
                        gDrawLinks[n].root = -1;
                    }
                }
                else if (ty == 13)
                {
                    // 寸法線・グリッド
                    gGridLayerCount = getInteger();
                    gCurGridLayer = getInteger();
                    // Tag 13: one more record than the stored count is read.
                    gGridLayer = new GridRec[gGridLayerCount + 1];
                    for (int n = 0; n < gGridLayer.Length; n++)
                    {
                        gGridLayer[n] = new GridRec();
                        getUserStruct(gGridLayer[n]);
                    }
                    if (gCurGridLayer >= gGridLayerCount)
                    {
                        gCurGridLayer = 0;
                    }
                }
                else if (ty == 15)
                {
                    // 積算テーブル
                    esSekisanTableType est = new esSekisanTableType();
                    // Tag 15: the record count is stored on the table before its body is read. The
                    // table is kept nowhere, so this branch only moves past the section.
                    est.RecordCount = getInteger();
                    getUserStruct(est);
                }
                else if (ty == 39)
                {
                    // 物件情報
                    esBukkenRecType ebr = new esBukkenRecType();
                    // Tag 39 works the same way, with two counts read ahead of the body; ebr is
                    // then discarded.
                    ebr.KyoutuuCount = getInteger();
                    ebr.DefSheetRecCount = getInteger();
                    getUserStruct(ebr);
                }
                else if (ty == 6) // 全描画用データ
                {
                    // Tag 6: gDrawMax is the highest index, so gDrawMax + 1 draw entries are read
                    // in order.
                    gDrawMax = getInteger();
                    gDraws = new DrawRec[gDrawMax + 1];
                    for (int n = 0; n < gDraws.Length; n++)
                    {
                        gDraws[n] = new DrawRec();
                        getUserStruct(gDraws[n]);
                    }
                }
                else if (ty == 17)
                {
                    // データバージョン
                    gDataVersion = getInteger();
                }
                else if (ty == 28)
                {
                    // テスト線
                    _ = getInteger();
                }
                else if (ty == 61)
                {
                    // Tag 61 is read with the usual header-and-array pattern and then discarded.
                    FileTempRec relMarkDim = new FileTempRec();
                    getUserStruct(relMarkDim);
                    RelMarkRec[] relMarks = new RelMarkRec[relMarkDim.iMax + 1];
                    if (relMarkDim.iMax != 0) { getUserStructArray(relMarks); }
                }
                else if (ty == 34)
                {
                    gBihin3DRecDim = new FileTempRec();
                    getUserStruct(gBihin3DRecDim);
                    gBihin3DRec = new Bihin3DRec[gBihin3DRecDim.iMax + 1];
                    if (gBihin3DRecDim.iMax != 0)
                    {
                        getUserStructArray(gBihin3DRec);
                    }
                }
                else if (ty == 37)
                {
                    // CAD旧型式図形
                    LoadCadBlock();
                }
                else if (ty == 36)
                {
                    // Tag 36: cnt + 1 strings are read and discarded.
                    int sxCnt = getInteger();
                    string[] sxTmp = new string[sxCnt + 1];
                    getStringArray(ref sxTmp);
                }
                else if (ty == 40)
                {
                    // 備品リスト
                    BihinListRec[] re = new BihinListRec[13];
                    // Tag 40 always holds 13 records, which are read and discarded.
                    getUserStructArray(re);
                }
                else if (ty == 31)
                {
                    // マップリスト
                    short cnt = getInteger();
                    // Tag 31 has a second short after the count, and it is skipped; the map list
                    // then holds count + 1 strings.
                    _ = getInteger();
                    gMaps = new string[cnt + 1];
                    getStringArray(ref gMaps);
                }
                else if (ty == 42)
                {
                    // 補助線
                    gHojyoDim = new FileTempRec();
                    getUserStruct(gHojyoDim);
                    gHojyo = new HojyoRec[gHojyoDim.iMax + 1];
                    if (gHojyoDim.iMax != 0)
                    {
                        getUserStructArray(gHojyo);
                    }
                }
                else if (ty == 20)
                {
                    // ファイル内イメージ
                    short cnt = getInteger();
                    // Tag 20 sizes fileMap2 from its own count: cnt + 1 entries.
                    fileMap2 = new int[cnt + 1];
                    getLongArray(ref fileMap2);
                }
                else if (ty == 22)
                {
                    // 立面展開済チェック
                    RitumenRec rmen = new RitumenRec();
                    // Tag 22 is read into a local record and discarded.
                    getUserStruct(rmen);
                }
                else if (ty == 24)
                {
                    // 注釈文字列リスト
                    short cnt = getInteger();
                    // Tag 24: count + 1 strings, read and discarded.
                    string[] url = new string[cnt + 1];
                    getStringArray(ref url);
                }
                else if (ty == 38)
                {
                    // Tag 38 is a single short, skipped.
                    _ = getInteger();
                }
                else if (ty == 41)
                {
                    // Tag 41 has no body: it moves the cursor to one less than the value in
                    // fileMap2[23], and the next tag is read from there. This needs an earlier tag
                    // 20 that filled at least 24 entries; otherwise fileMap2 is null or too short
                    // and this line throws.
                    bpos = fileMap2[23] - 1;
                }
                else if (ty == 59)
                {
                    // Tag 59 is an 80-character fixed string, skipped.
                    _ = getFixString(80);
                }
                else if (ty == 43)
                {
                    gObj3DRecDim = new FileTempRec();
                    getUserStruct(gObj3DRecDim);
                    gObj3DRec = new Obj3DRec[gObj3DRecDim.iMax + 1];
                    if (gObj3DRecDim.iMax != 0)
                    {
                        getUserStructArray(gObj3DRec);
                    }
                }
                else if (ty == 52)
                {
                    // 備品テーブル
                    short cnt = getInteger();
                    // Tag 52 has two parts: a type table of cnt + 1 records that is discarded,
                    // then the block header and records. Unlike the other sections, the block
                    // records are read even when iMax is 0, so at least one record is always
                    // consumed.
                    BihinTypeRec[] bht = new BihinTypeRec[cnt + 1];
                    getUserStructArray(bht);
                    // 備品ブロック
                    gBihinBlockRecDim = new FileTempRec();
                    getUserStruct(gBihinBlockRecDim);
                    gBihinBlockRec = new BihinBlockRec[gBihinBlockRecDim.iMax + 1];
                    getUserStructArray(gBihinBlockRec);
                }
                else if (ty == 53)
                {
                    short cnt = getInteger();
                    if (cnt != 0)
                    {
                        // Tag 53 is skipped by size rather than parsed, taking each of cnt + 1
                        // entries as 26 bytes; a cnt of 4 skips 130 bytes, and a count of 0 skips
                        // nothing.
                        bpos += 26 * (cnt + 1);
                    }
                }
                else if (ty == 54)
                {
                    // 技術・内職用データ
                    short cnt = getInteger();
                    if (cnt != 0)
                    {
                        // Tag 54: each of cnt + 1 entries is 10 skipped bytes followed by a string
                        // that is read and dropped; a cnt of 0 reads nothing more.
                        for (int n = 0; n <= cnt; n++)
                        {
                            bpos += 10;
                            _ = getString();
                        }
                    }
                }
                else if (ty == 55)
                {
                    FileTempRec ftrec = new FileTempRec();
                    getUserStruct(ftrec);
                    // Tag 55 only skips data. The header goes into a local, and an iMax of zero or
                    // less means no entries follow.
                    if (ftrec.iMax > 0)
                    {
                        for (int n = 0; n < ftrec.iMax + 1; n++)
                        {
                            // Each entry is skipped as 4 and then 130 bytes, a string array, 8
                            // more bytes and an int array. The arrays start empty and are passed
                            // by ref, so how many items each call consumes is left to
                            // getStringArray and getLongArray.
                            bpos += 4;
                            bpos += 130;
                            string[] pxStr = new string[0];
                            getStringArray(ref pxStr);
                            bpos += 8;
                            int[] pxInt = new int[0];
                            getLongArray(ref pxInt);
                        }
                    }
                }
                else if (ty == 57)
                {
                    // Z線
                    gZLineRecDim = new FileTempRec();
                    getUserStruct(gZLineRecDim);
                    gZLineRec = new ZLineRec[gZLineRecDim.iMax + 1];
                    if (gZLineRecDim.iMax != 0)
                    {
                        getUserStructArray(gZLineRec);
                    }
                }
                else if (ty == 58)
                {
                    // 寸法
                    gSunpouRecDim = new FileTempRec();
                    getUserStruct(gSunpouRecDim);
                    gSunpouRec = new SunpouRec[gSunpouRecDim.iMax + 1];
                    if (gSunpouRecDim.iMax != 0)
                    {
                        getUserStructArray(gSunpouRec);
                    }
                }
                else if (ty == 60)
                {
                    // 部屋の梁線データ
                    short m = getInteger();
                    // Tag 60: m sets the length of the arrays that follow the RoomTexture record;
                    // when m is 0 or less, neither the record nor those arrays are read.
                    if (m > 0)
                    {
                        string[] mojisuu_s = new string[0];
                        short[] mojisuu_l = new short[0];
                        RoomTexture ro_tex = new RoomTexture();
                        getUserStruct(ro_tex);
                        // From version 32 on, both arrays are exactly m + 1 long.
                        if (gDataVersion >= 32)
                        {
                            mojisuu_s = new string[m + 1];
                            mojisuu_l = new short[m + 1];
                            getStringArray(ref mojisuu_s);
                            getIntegerArray(ref mojisuu_l);
                        }
                        else
                        {
                            // Before version 32 the array length is not stored, so lengths m + 1 +
                            // k are tried for k from 0 upward. For each guess both arrays are
                            // read, then a short; if it lies in 0 to 9, that many plus one strings
                            // are read, and the next short must be -5 for the guess to hold. For
                            // example, m of 2 tries length 3, then 4, and so on.
                            int k = 0;
                            do
                            {
                                int tmpPos = bpos;
                                mojisuu_s = new string[m + k + 1];
                                mojisuu_l = new short[m + k + 1];
                                getStringArray(ref mojisuu_s);
                                getIntegerArray(ref mojisuu_l);
                                short tmp_char = getInteger();
                                if (tmp_char >= 0 && tmp_char < 10)
                                {
                                    string[] tmp_text = new string[tmp_char + 1];
                                    getStringArray(ref tmp_text);
                                    // When -5 follows, the guess is accepted. The arrays are read
                                    // again from tmpPos, so the short tested above is read once
                                    // more as n1 below and its strings are consumed there, leaving
                                    // the -5 as the next section tag.
                                    if (getInteger() == -5)
                                    {
                                        bpos = tmpPos;
                                        mojisuu_s = new string[m + k + 1];
                                        mojisuu_l = new short[m + k + 1];
                                        getStringArray(ref mojisuu_s);
                                        getIntegerArray(ref mojisuu_l);
                                        k = 0;
                                        break;
                                    }
                                }
                                // A failed guess rewinds and tries one entry longer; after 10000
                                // failures bpos is left at tmpPos, just after the RoomTexture
                                // record.
                                bpos = tmpPos;
                                k += 1;
                            } while (!(k >= 10000));
                        }
                    }
                    // Every version then reads n1 and, when it is positive, n1 + 1 strings.
                    short n1 = getInteger();
                    if (n1 > 0)
                    {
                        string[] mojisuu_s = new string[n1 + 1];
                        getStringArray(ref mojisuu_s);
                    }
                }
                else if (ty == 67)
                {
                    // 新階段
                    short cnt = getInteger();
                    // Tag 67: count + 1 records; a count of 0 allocates one slot and reads
                    // nothing.
                    gNKaidanRec = new NKaidanRec[cnt + 1];
                    if (cnt != 0)
                    {
                        getUserStructArray(gNKaidanRec);
                    }
                }
                else if (ty == -1)
                {
                    // Negative tags act as end markers only for files below a per-tag version: tag
                    // -k stops the load when gDataVersion is under that tag's threshold and is
                    // otherwise passed over. With version 20, for example, -3 stops the load
                    // because 20 is below 22, while -2 does not, since 20 is not below 19.
                    if (gDataVersion < 18)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -2)
                {
                    if (gDataVersion < 19)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -3)
                {
                    if (gDataVersion < 22)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -4)
                {
                    if (gDataVersion < 23)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -5)
                {
                    if (gDataVersion < 25)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -6)
                {
                    if (gDataVersion < 26)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -7)
                {
                    if (gDataVersion < 27)
                    {
                        procStop = true;
                    }
                }
                else if (ty == -8)
                {
                    if (gDataVersion < 28)
                    {
                        procStop = true;
                    }
                }
            }
            // This is the only return, so the result is true whenever the method returns; failures
            // surface only as exceptions.
            return true;
        }

        // CAD読み込み
        void LoadCadBlock()
        {
            // Reads the CAD block in two passes over four-character tags. The first pass handles
            // VERS, V3DT, V1DT and V2DT until the END tag or an unknown tag. The second reads the
            // optional MES1 and DPL2 trailers. All results go into gCad.
            var cnt = true;
            while (cnt)
            {
                // An unknown tag ends this pass with its four characters already consumed, unlike
                // in the second pass.
                string sxStr = getFixString(4);
                switch (sxStr)
                {
                    case "VERS":
                        // VERS is followed by one short, which is skipped.
                        _ = getInteger();
                        break;
                    case "V3DT":
                        // V3DT is a fixed sequence of header-plus-array pairs: lines, text,
                        // polylines, render entries, file names, areas and layers, then two
                        // skipped shorts, then books and figures, and this order has to match the
                        // file. Each array gets Max + 1 slots but is read only when Max is above
                        // 0, so a Max of 0 leaves one null slot.
                        getUserStruct(gCad.gLnDim);
                        gCad.gLn = new LineRec[gCad.gLnDim.Max + 1];
                        if (gCad.gLnDim.Max > 0)
                        {
                            getUserStructArray(gCad.gLn);
                        }
                        getUserStruct(gCad.gTxDim);
                        gCad.gTx = new TextRec[gCad.gTxDim.Max + 1];
                        if (gCad.gTxDim.Max > 0)
                        {
                            getUserStructArray(gCad.gTx);
                        }
                        getUserStruct(gCad.gPlDim);
                        gCad.gPl = new PolyRec[gCad.gPlDim.Max + 1];
                        if (gCad.gPlDim.Max > 0)
                        {
                            getUserStructArray(gCad.gPl);
                        }
                        getUserStruct(gCad.gReDim);
                        gCad.gRe = new RendRec[gCad.gReDim.Max + 1];
                        if (gCad.gReDim.Max > 0)
                        {
                            getUserStructArray(gCad.gRe);
                        }
                        getUserStruct(gCad.gFNameDim);
                        // File names take iMax from their header instead of Max.
                        gCad.gFName = new string[gCad.gFNameDim.iMax + 1];
                        if (gCad.gFNameDim.iMax > 0)
                        {
                            getStringArray(ref gCad.gFName);
                        }
                        getUserStruct(gCad.gArDim);
                        gCad.gAr = new AreaRec[gCad.gArDim.Max + 1];
                        if (gCad.gArDim.Max > 0)
                        {
                            getUserStructArray(gCad.gAr);
                        }
                        getUserStruct(gCad.gLayerDim);
                        gCad.gLayer = new LayerRec[gCad.gLayerDim.Max + 1];
                        if (gCad.gLayerDim.Max > 0)
                        {
                            getUserStructArray(gCad.gLayer);
                        }
                        // Two shorts between the layer and book parts are read and ignored.
                        _ = getInteger();
                        _ = getInteger();
                        getUserStruct(gCad.gBookDim);
                        gCad.gBook = new BookRec[gCad.gBookDim.Max + 1];
                        if (gCad.gBookDim.Max > 0)
                        {
                            getUserStructArray(gCad.gBook);
                        }
                        getUserStruct(gCad.gFgDim);
                        gCad.gFg = new FigRec[gCad.gFgDim.Max + 1];
                        if (gCad.gFgDim.Max > 0)
                        {
                            getUserStructArray(gCad.gFg);
                        }
                        break;
                    case "END ":
                        cnt = false;
                        break;
                    case "V1DT":
                        // V1DT and V2DT consume only their tag and carry no body here.
                        break;
                    case "V2DT":
                        break;
                    default:
                        cnt = false;
                        break;
                }
            }

            cnt = true;
            while (cnt)
            {
                // Remembers the position so that an unrecognised tag can be given back to
                // ZumenLoad, which then reads those four bytes as its next section tag.
                int tmpPos = bpos;
                string sxStr = getFixString(4);
                switch (sxStr)
                {
                    case "MES1":
                        // MES1 follows the usual header-and-array pattern into gMe.
                        getUserStruct(gCad.gMeDim);
                        gCad.gMe = new MesRec[gCad.gMeDim.Max + 1];
                        if (gCad.gMeDim.Max > 0)
                        {
                            getUserStructArray(gCad.gMe);
                        }
                        break;
                    case "DPL2":
                        // DPL2 has no header of its own: its length comes from the polyline header
                        // read under V3DT, so it must follow that block, and nothing is read when
                        // there are no polylines.
                        if (gCad.gPlDim.Max > 0)
                        {
                            gCad.gPl2 = new Poly2Rec[gCad.gPlDim.Max + 1];
                            getUserStructArray(gCad.gPl2);
                        }
                        break;
                    default:
                        bpos = tmpPos;
                        cnt = false;
                        break;
                }
            }
        }


        /// <summary>
        /// Draws floor 1 in a fixed order, each step painting over the ones before: the list 11
        /// elements, filled rooms, room outlines at wall width, openings (whose white strokes cover
        /// those outlines), drawType 5 entries on the room list, and finally room names. mag
        /// reaches only the opening drawing.
        /// </summary>
        public void drawZumen(System.Windows.Media.DrawingContext dc, double mag)
        {
            DrawGaikou(dc);
            DrawRoomLink(dc, 1, 1);
            DrawRoomKabe(dc, 1);
            DrawTateguLink(dc, mag, 1);
            DrawRoomLink(dc, 1, 5);
            DrawRoomNameLink(dc, 1);
        }

        // ブロックのサイズを取得する
        public Rect getFitRect()
        {
            // Bounding box of every point on list 1, walked in forward order. InitMinMax starts
            // min at int.MaxValue and max at -int.MaxValue so the first point sets both corners,
            // and the helpers update the objects passed to them.
            POINTAPI minp = new POINTAPI();
            POINTAPI maxp = new POINTAPI();
            InitMinMax(minp, maxp);
            int dp = gDrawLinks[1].root;
            while (dp != -1)
            {
                for (int n = 0; n < gDraws[dp].pointCount; n++)
                {
                    POINTAPI po = gDraws[dp].point[n];
                    if (minp.x > po.x)
                    {
                        minp.x = po.x;
                    }
                    if (minp.y > po.y)
                    {
                        minp.y = po.y;
                    }
                    if (maxp.x < po.x)
                    {
                        maxp.x = po.x;
                    }
                    if (maxp.y < po.y)
                    {
                        maxp.y = po.y;
                    }
                }
                dp = gDraws[dp].nextLink;
            }
            // An empty list leaves min above max, and a flat one gives zero width or height; both
            // cases return a zero Rect at the origin. Points (0,0) and (100,50) give Rect(0, 0,
            // 100, 50).
            if (minp.x >= maxp.x || minp.y >= maxp.y)
            {
                return new System.Windows.Rect();
            }
            else
            {
                return new System.Windows.Rect(minp.x, minp.y, maxp.x - minp.x, maxp.y - minp.y);
            }
        }

        /// <summary>
        /// Yields the entries of room list kai (kai 1 to 3 select lists 1 to 3) from tail to head:
        /// it first walks nextLink to the last entry, then follows prevLink until -1. As an
        /// iterator it does nothing until enumerated, and a kai outside 1 to 3 throws from the
        /// table lookup.
        /// </summary>
        protected IEnumerable<short> reversRoomDraw(int kai)
        {
            int[] glt = new int[] { 1, 2, 3 };
            int gl = glt[kai - 1];
            short dp = gDrawLinks[gl].root;
            if (dp == -1) yield break;
            while (gDraws[dp].nextLink != -1)
            {
                dp = gDraws[dp].nextLink;
            }
            while (dp != -1)
            {
                yield return dp;
                dp = gDraws[dp].prevLink;
            }
        }

        /// <summary>
        /// Same reverse walk, over lists 4 to 6 for kai 1 to 3.
        /// </summary>
        protected IEnumerable<short> reversTateguDraw(int kai)
        {
            int[] glt = new int[] { 4, 5, 6 };
            int gl = glt[kai - 1];
            short dp = gDrawLinks[gl].root;
            if (dp == -1) yield break;
            while (gDraws[dp].nextLink != -1)
            {
                dp = gDraws[dp].nextLink;
            }
            while (dp != -1)
            {
                yield return dp;
                dp = gDraws[dp].prevLink;
            }
        }

        /// <summary>
        /// Same reverse walk, over lists 7 to 9 for kai 1 to 3.
        /// </summary>
        protected IEnumerable<short> reversKabeDraw(int kai)
        {
            int[] glt = new int[] { 7, 8, 9 };
            int gl = glt[kai - 1];
            short dp = gDrawLinks[gl].root;
            if (dp == -1) yield break;
            while (gDraws[dp].nextLink != -1)
            {
                dp = gDraws[dp].nextLink;
            }
            while (dp != -1)
            {
                yield return dp;
                dp = gDraws[dp].prevLink;
            }
        }

        /// <summary>
        /// Draws the entries of room list kai whose drawType, keeping only the bits in 0x5F, equals
        /// dtype, so a drawType of 0x21 matches dtype 1. Entries with drawSub bit 0x80 set are
        /// drawn in a first pass and the rest in a second pass, which puts the unflagged ones on
        /// top.
        /// </summary>
        private void DrawRoomLink(System.Windows.Media.DrawingContext dc, int kai, short dtype)
        {
            foreach (var dp in reversRoomDraw(kai))
            {
                if ((gDraws[dp].drawType & 0x5F) == dtype && (gDraws[dp].drawSub & 0x80) != 0)
                {
                    DrawData(dc, dp, true);
                }
            }
            foreach (var dp in reversRoomDraw(kai))
            {
                if ((gDraws[dp].drawType & 0x5F) == dtype && (gDraws[dp].drawSub & 0x80) == 0)
                {
                    DrawData(dc, dp, true);
                }
            }
        }

        private void DrawRoomNameLink(System.Windows.Media.DrawingContext dc, int kai)
        {
            foreach (var dp in reversRoomDraw(kai))
            {
                if ((gDraws[dp].drawType & 0x5F) == 1)
                {
                    RoomRec rm = gRoomRec[gDraws[dp].infoIndex];
                    if (rm.jyouDisp != 3)
                    {
                        POINTAPI namePos = rm.NamePos;
                        var fStyle = FontStyles.Normal;
                        var fWeight = FontWeights.Medium;
                        string[] tag = rm.name.Split('\u0001');
                        if (tag.Length > 1)    // ユーザー設定
                        {
                            string[] tagv = tag[1].Split(',');
                            string fText = tag[0];
                            double fSize = (double.Parse(tagv[1])) * CommonConst.FONT_SCALE;
                            string fTypeFace = tagv[0];
                            // A typeface with a leading @ is drawn vertically by drawTateText.
                            if (fTypeFace.StartsWith("@"))
                            {
                                drawTateText(dc, namePos.x, namePos.y, fText, fTypeFace, fSize);
                            }
                            else
                            {
                                // Centered alignment builds the geometry centered horizontally on
                                // namePos.x.
                                var g = new FormattedText(fText, System.Globalization.CultureInfo.GetCultureInfo("ja-JP"), FlowDirection.LeftToRight, new Typeface(new FontFamily(fTypeFace), fStyle, fWeight, FontStretches.Normal), fSize, Brushes.Black) { TextAlignment = TextAlignment.Center }.BuildGeometry(new Point(namePos.x, namePos.y));
                                var dy = g.Bounds;
                                // Shifting up by half the bounds height centers the text
                                // vertically on namePos.
                                Transform transform = new TranslateTransform(0, -dy.Height / 2);
                                g.Transform = transform;
                                // A wide white stroke drawn first forms a halo that masks the
                                // lines beneath the text; the thin black stroke then redraws the
                                // glyph edges on top.
                                Pen pen2 = new Pen(Brushes.White, 100);
                                pen2.LineJoin = PenLineJoin.Round;
                                dc.DrawGeometry(Brushes.Black, pen2, g);
                                dc.DrawGeometry(Brushes.Black, new Pen(Brushes.Black, 1), g);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws text top to bottom, centered on (cx, cy), using the first typeface in the family
        /// (named without its leading @) that yields a GlyphTypeface; if none does, nothing is
        /// drawn.
        /// </summary>
        private void drawTateText(System.Windows.Media.DrawingContext dc, double cx, double cy, string text, string fontName, double fontSize)
        {
            // 任意の長さのGlyphIndex列を入力し，バウンディングボックスのサイズを取得

            var ff = new FontFamily(fontName.Substring(1, fontName.Length - 1));
            foreach (var t in ff.GetTypefaces())
            {
                var gtf = new GlyphTypeface();
                if (t.TryGetGlyphTypeface(out gtf))
                {
                    // Glyph indexes are mapped through the converter from
                    // GetVerticalGlyphConverter before their outlines are taken.
                    var ti = new WaterTrans.TypeLoader.TypefaceInfo(gtf.GetFontStream(), 0);
                    var glyphConverter = ti.GetVerticalGlyphConverter();
                    var xx = ti.GetHalfAdjustmentMetrics(true);

                    // AdvanceHeights are in em units, so multiplying by fontSize gives the column
                    // height. Three glyphs with an advance of 1.0 at size 100 give 300, so with cy
                    // at 1000 the first glyph is placed at 1000 − 150 + 100 = 950.
                    double allHeight = 0;
                    for (int n = 0; n < text.Length; n++)
                    {
                        char ch = text[n];
                        ushort index = GetGlyphIndex(gtf, ch);
                        allHeight += gtf.AdvanceHeights[index] * fontSize;
                    }

                    // The column is centered on cx by starting half a font size to the left.
                    double cp_x = cx - fontSize / 2;
                    double cp_y = cy - allHeight / 2 + fontSize;
                    for (int n = 0; n < text.Length; n++)
                    {
                        char ch = text[n];
                        ushort index = GetGlyphIndex(gtf, ch);
                        index = glyphConverter.Convert(index);
                        var g = gtf.GetGlyphOutline(index, fontSize, fontSize);
                        Transform transform = new TranslateTransform(cp_x, cp_y);
                        g.Transform = transform;
                        Pen pen2 = new Pen(Brushes.White, 100);
                        pen2.LineJoin = PenLineJoin.Round;
                        dc.DrawGeometry(Brushes.Black, pen2, g);
                        dc.DrawGeometry(Brushes.Black, new Pen(Brushes.Black, 1), g);
                        // Each glyph moves the position down by the advance height of its
                        // converted glyph.
                        cp_y += gtf.AdvanceHeights[index] * fontSize;
                    }
                    // Stops after the first usable typeface, so the text is drawn once rather than
                    // once per face.
                    break;
                }
            }
        }

        /// <summary>
        /// Looks up the glyph for c, falling back to the glyph for '?' and then to glyph 0 when the
        /// font has neither.
        /// </summary>
        private ushort GetGlyphIndex(GlyphTypeface gtf, Char c)
        {
            int i = c;
            if (gtf.CharacterToGlyphMap.ContainsKey(i))
            {
                return gtf.CharacterToGlyphMap[i];
            }
            else if (gtf.CharacterToGlyphMap.ContainsKey((int)'?'))
            {
                return gtf.CharacterToGlyphMap[(int)'?'];
            }
            else
            {
                return 0; // 見つからなかったらインデックス０
            }
        }

        /// <summary>
        /// Draws outlines only, with no fill, for entries of room list kai whose masked drawType
        /// equals the list number. It again uses two passes so entries without drawSub bit 0x80
        /// land on top; flagged ones get a 10-unit pen and the rest gKabeW.
        /// </summary>
        private void DrawRoomKabe(System.Windows.Media.DrawingContext dc, int kai)
        {
            short[] glt = new short[] { 1, 2, 3 };
            short gl = glt[kai - 1];
            foreach (var dp in reversRoomDraw(kai))
            {
                if ((gDraws[dp].drawType & 0x5F) == gl && (gDraws[dp].drawSub & 0x80) != 0)
                {
                    System.Windows.Media.Pen pen2 = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 10);
                    int d = gRoomRec[gDraws[dp].infoIndex].col;
                    byte r1 = (byte)(d / 65536);
                    byte g1 = (byte)(d / 256);
                    DrawLines(dc, dp, null, pen2);
                }
            }
            foreach (var dp in reversRoomDraw(kai))
            {
                if ((gDraws[dp].drawType & 0x5F) == gl && (gDraws[dp].drawSub & 0x80) == 0)
                {
                    Pen pen2 = new Pen(Brushes.Black, gKabeW);
                    int d = gRoomRec[gDraws[dp].infoIndex].col;
                    byte r1 = (byte)(d / 65536);
                    byte g1 = (byte)(d / 256);
                    DrawLines(dc, dp, null, pen2);
                }
            }
        }

        /// <summary>
        /// Draws text in a fixed font at fsize × mag, placed by posidx as a 3×3 anchor grid: posidx
        /// % 3 picks left, center or right, and posidx / 3 picks top, middle or bottom relative to
        /// pt. posidx 5 gives column 2 and row 1, shifting left by the full width and up by half
        /// the height, so pt lands at the right middle. An out-of-grid value leaves the unmatched
        /// axis unshifted.
        /// </summary>
        public void drawText(System.Windows.Media.DrawingContext dc, double mag, string text, int fsize, System.Windows.Point pt, int posidx)
        {
            string ff = "ＭＳ ゴシック";
            var g = new System.Windows.Media.FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo("ja-JP"), System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(ff), fsize * mag, System.Windows.Media.Brushes.Black);
            var gp = g.BuildGeometry(pt);
            // 描画位置の調整
            System.Windows.Rect m1 = gp.Bounds;
            int wd = posidx % 3;
            int ht = posidx / 3;
            double mp_x = 0;
            double mp_y = 0;
            switch (wd)
            {
                case 0:
                    mp_x = 0;
                    break;
                case 1:
                    mp_x = -m1.Width / 2;
                    break;
                case 2:
                    mp_x = -m1.Width;
                    break;
            }
            switch (ht)
            {
                case 0:
                    mp_y = 0;
                    break;
                case 1:
                    mp_y = -m1.Height / 2;
                    break;
                case 2:
                    mp_y = -m1.Height;
                    break;
            }
            System.Windows.Media.Transform transform = new System.Windows.Media.TranslateTransform(mp_x, mp_y);
            gp.Transform = transform;

            // The halo width grows with mag, keeping pace with the text size.
            System.Windows.Media.Pen pen2 = new System.Windows.Media.Pen(System.Windows.Media.Brushes.White, 4 * mag);
            pen2.LineJoin = System.Windows.Media.PenLineJoin.Round;
            dc.DrawGeometry(System.Windows.Media.Brushes.Black, pen2, gp);
            dc.DrawGeometry(System.Windows.Media.Brushes.Black, null, gp);

        }

        /// <summary>
        /// Draws one opening between (px, py) and (nx, ny). bm maps local coordinates to the page,
        /// with u running along the segment from the first point and v across it, sign flipped:
        /// page = (cs·u + si·v + px, si·u − cs·v + py). For a segment along +x, local (0, 10) maps
        /// to (px, py − 10).
        /// </summary>
        private void DrawTategu(System.Windows.Media.DrawingContext dc,
                                double mag, int type,
                                double px, double py,
                                double nx, double ny,
                                short dcd, short mai, short tw)
        {
            double dx = nx - px;
            double dy = ny - py;
            double len = Math.Sqrt(dx * dx + dy * dy);
            double cs = dx / len;
            double si = dy / len;

            System.Windows.Media.Matrix bm = new System.Windows.Media.Matrix(cs, si, si, -cs, px, py);
            System.Windows.Media.Transform tr = new System.Windows.Media.MatrixTransform(bm);
            // sp and ep are the two ends pulled inward along the segment by gKabeW2.
            System.Windows.Point sp = new System.Windows.Point(gKabeW2 * cs + px, gKabeW2 * si + py);
            System.Windows.Point ep = new System.Windows.Point(-gKabeW2 * cs + nx, -gKabeW2 * si + ny);
            // A white stroke of wall width over that inset span erases the outline drawn earlier
            // by DrawRoomKabe, which is why drawZumen draws walls first. Every type gets this gap,
            // but only type 6 adds a figure.
            System.Windows.Media.Pen pn = new System.Windows.Media.Pen(System.Windows.Media.Brushes.White, gKabeW);
            dc.DrawLine(pn, sp, ep);


            switch (type)
            {
                case 6:   // 幅木戸
                    System.Windows.Media.StreamGeometry mo = new System.Windows.Media.StreamGeometry();
                    using (var mc = mo.Open())
                    {
                        // Arc radius; it equals the distance between sp and ep, len − 2·gKabeW2,
                        // when gKabeW2 is half of gKabeW.
                        double r = len - gKabeW;    // 戸の半径
                        System.Windows.Media.SweepDirection mk = System.Windows.Media.SweepDirection.Clockwise;
                        System.Windows.Point[] plist = new System.Windows.Point[3];
                        System.Windows.Point cp11;
                        // dcd picks the figure's path. Cases 0 and 3 run from ep to sp and arc to
                        // a point r off the segment at ep's local position. Cases 1 and 2 run from
                        // sp to ep and arc to a point r off the segment at sp's local position, on
                        // the negative v side only in case 1. The sweep direction chooses which of
                        // the two possible arcs of radius r is drawn.
                        switch (dcd)
                        {
                            case 0:
                                mk = System.Windows.Media.SweepDirection.Counterclockwise;
                                cp11 = new System.Windows.Point(len - gKabeW2, r);
                                cp11 = tr.Transform(cp11);
                                plist[0] = ep;
                                plist[1] = sp;
                                plist[2] = cp11;
                                break;
                            case 1:
                                cp11 = new System.Windows.Point(gKabeW2, -r);
                                cp11 = tr.Transform(cp11);
                                plist[0] = sp;
                                plist[1] = ep;
                                plist[2] = cp11;
                                break;
                            case 2:
                                mk = System.Windows.Media.SweepDirection.Counterclockwise;
                                cp11 = new System.Windows.Point(gKabeW2, r);
                                cp11 = tr.Transform(cp11);
                                plist[0] = sp;
                                plist[1] = ep;
                                plist[2] = cp11;
                                break;
                            case 3:
                                cp11 = new System.Windows.Point(len - gKabeW2, r);
                                cp11 = tr.Transform(cp11);
                                plist[0] = ep;
                                plist[1] = sp;
                                plist[2] = cp11;
                                break;
                        }
                        // The straight edge along the opening is not stroked while the arc is; the
                        // closed figure is filled white and outlined in black at width mag.
                        mc.BeginFigure(plist[0], true, true);
                        mc.LineTo(plist[1], false, false);
                        mc.ArcTo(plist[2], new System.Windows.Size(r, r), 0, false, mk, true, false);
                    }
                    dc.DrawGeometry(System.Windows.Media.Brushes.White, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, mag), mo);

                    break;
                default:
                    break;
            }
        }

        // 建具リンクの描画
        private void DrawTateguLink(System.Windows.Media.DrawingContext dc, double mag, int kai)
        {
            // Draws each drawType 2 entry of tategu list kai, tail to head, passing its record's
            // type, its first two points, and drawSub as the case selector.
            foreach (var dp in reversTateguDraw(kai))
            {
                if ((gDraws[dp].drawType & 0x5F) == 2)
                {
                    int tp = gDraws[dp].infoIndex;
                    DrawTategu(dc, mag, gTateguRec[tp].type,
                        gDraws[dp].point[0].x, gDraws[dp].point[0].y,
                        gDraws[dp].point[1].x, gDraws[dp].point[1].y,
                        gDraws[dp].drawSub, gTateguRec[tp].maisu, gTateguRec[tp].width);
                }
            }
        }
        /// <summary>
        /// Yields entries of list 11 in forward order: drawType 5 and 23 always, and 20 unless
        /// drawSub is 1; anything else is skipped.
        /// </summary>
        protected IEnumerable<short> GaikouDraw()
        {
            short dp = gDrawLinks[11].root;
            while (dp != -1)
            {
                switch (gDraws[dp].drawType & 0x5F)
                {
                    case 5:
                        yield return dp;
                        break;
                    case 20:
                        if (gDraws[dp].drawSub != 1)
                        {
                            yield return dp;
                        }
                        break;
                    case 23:
                        yield return dp;
                        break;
                }
                dp = gDraws[dp].nextLink;
            }
        }
        /// <summary>
        /// Each yielded entry goes through DrawData; drawType 23 has no case there, so it gets the
        /// default blue outline.
        /// </summary>
        private void DrawGaikou(System.Windows.Media.DrawingContext dc)
        {
            foreach (var dp in GaikouDraw())
            {
                DrawData(dc, dp, true);
            }
        }

        // 線分データをの描画
        private void DrawLines(System.Windows.Media.DrawingContext dc, short dp, System.Windows.Media.Brush brush, System.Windows.Media.Pen pen)
        {
            // Builds a closed polyline from the entry's points. It starts at the last point and
            // adds a line to every point in order, so the path returns to where it began. The
            // figure is filled only when brush is not null, and it needs a pointCount of at least
            // 1.
            System.Windows.Media.StreamGeometry sg = new System.Windows.Media.StreamGeometry();
            using (var sc = sg.Open())
            {
                int pos = gDraws[dp].pointCount - 1;
                sc.BeginFigure(new System.Windows.Point(gDraws[dp].point[pos].x, gDraws[dp].point[pos].y), brush != null, true);
                for (int n = 0; n < gDraws[dp].pointCount; n++)
                {
                    System.Windows.Point pt = new System.Windows.Point(gDraws[dp].point[n].x, gDraws[dp].point[n].y);
                    sc.LineTo(pt, true, false);
                }
                dc.DrawGeometry(brush, pen, sg);
            }

        }


        // 指定された名称のレイヤーを探索
        protected short FindLayer(string lname)
        {
            // Linear search over the first gLayerDim.Cnt layers, skipping any whose refCnt is 0 or
            // less; returns the index of the first exact, case-sensitive name match, or -1.
            for (short n = 0; n < gCad.gLayerDim.Cnt; n++)
            {
                if (gCad.gLayer[n].refCnt > 0)
                {
                    if (lname.Equals(gCad.gLayer[n].name))
                    {
                        return n;
                    }
                }
            }
            return -1;
        }

        // 色変換
        //     col  32bit  (0)B0G0R0(0)
        protected System.Windows.Media.Color convColor(int col)
        {
            // Takes the low byte as red, the next byte as green and the third as blue; 0x00336699
            // gives R 0x99, G 0x66, B 0x33. The byte casts keep only the low eight bits of each
            // quotient.
            byte g1 = (byte)(col / 65536);
            byte b1 = (byte)(col / 256);
            return System.Windows.Media.Color.FromRgb((byte)(col & 0xFF), b1, g1);
        }

        // 個別データの描画
        private void DrawData(System.Windows.Media.DrawingContext dc, short dp, bool noGroupFlag)
        {
            // Renders one entry according to its masked drawType: 1 fills and outlines a room, 4
            // outlines with a 20-unit pen, 5 places a pattern, 20 places a layer from gCad, and
            // anything else is outlined in blue.
            switch (gDraws[dp].drawType & 0x5f)
            {
                case 1:     // 部屋データの外枠
                    // Flagged entries (drawSub bit 0x80) get a 10-unit outline and others gKabeW;
                    // the fill colour unpacks col the same way as convColor.
                    int outlineWidth = ((gDraws[dp].drawSub & 0x80) != 0) ? 10 : gKabeW;
                    System.Windows.Media.Pen pen2 = new Pen(System.Windows.Media.Brushes.Black, outlineWidth);
                    int d = gRoomRec[gDraws[dp].infoIndex].col;
                    byte r1 = (byte)(d / 65536);
                    byte g1 = (byte)(d / 256);
                    System.Windows.Media.Brush bs = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(d & 0xFF), g1, r1));
                    DrawLines(dc, dp, bs, pen2);
                    break;
                case 4:     // 屋根線
                    System.Windows.Media.Pen roofPen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 20);
                    DrawLines(dc, dp, null, roofPen);
                    break;
                case 5:     // 備品
                    {
                        // The entry's two points give the placement origin and direction, and the
                        // record's width and height give the target size.
                        short rn = gDraws[dp].infoIndex;
                        int x0 = gDraws[dp].point[0].x;
                        int y0 = gDraws[dp].point[0].y;
                        int x1 = gDraws[dp].point[1].x;
                        int y1 = gDraws[dp].point[1].y;
                        int wi = gBihinRec[rn].width;
                        int he = gBihinRec[rn].height;
                        short tmpIndex = -1;
                        // Finds the block record whose Number equals drawSub; when there is none,
                        // nothing is drawn.
                        short maxp = GetBihinBlockIndex(gDraws[dp].drawSub);
                        if (maxp >= 0)
                        {
                            POINTAPI minp = new POINTAPI();
                            POINTAPI maxp2 = new POINTAPI();    //  基となる備品
                            ESCadBlock parm = new ESCadBlock();

                            // 基となるCADデータ
                            if (gBihinBlockRec[maxp].type == 2001)  // 指定長さ
                            {
                                // Type 2001 takes its bounds straight from the two points, and
                                // parm stays a new ESCadBlock, so drawing goes ahead only if that
                                // block has a render list.
                                minp.x = x0;
                                minp.y = y0;
                                maxp2.x = x1;
                                maxp2.y = y1;
                                tmpIndex = -1;
                            }
                            else
                            {
                                // まずは、備品図形のレイヤを検索してみる
                                tmpIndex = FindLayer(":b" + gBihinBlockRec[maxp].Number);
                                // A layer in the current file named :b plus the block Number is
                                // used first. Without one, the pattern is loaded from the file
                                // named by bpat, and a path outside the pattern folder ends the
                                // case with nothing drawn.
                                if (tmpIndex == -1)
                                {
                                    string bpatPath = GetBihinPatternPath(gBihinBlockRec[maxp].bpat);
                                    if (bpatPath == null)
                                    {
                                        break;
                                    }
                                    ESCad param = new ESCad();
                                    param.LoadESP(bpatPath);
                                    setESParam(param, parm);
                                }
                                else
                                {
                                    // A clone of gCad with gRe swapped for the layer's render
                                    // list, so only that layer is measured and drawn.
                                    parm = gCad.clone();
                                    parm.gRe = parm.gLayer[tmpIndex].r;
                                }

                                // The pattern's bounds become the source rectangle for scaling and
                                // anchoring.
                                InitMinMax(minp, maxp2);
                                getMinMax(parm, minp, maxp2);
                            }

                            short kijyun = gBihinBlockRec[maxp].kijyun;

                            // Drawing needs a render list and bounds that are not inverted.
                            if (parm.gRe != null && minp.x <= maxp2.x && minp.y <= maxp2.y)
                            {
                                // 正規化向きベクトル取得
                                double x = x1 - x0;
                                double y = y1 - y0;
                                double l0 = Math.Sqrt(x * x + y * y);
                                double m0 = 1;
                                double m1 = 1;

                                // Placement is skipped when the two points are less than 0.0001
                                // apart.
                                if (l0 >= 0.0001)
                                {
                                    double t0 = x / l0;
                                    double t1 = y / l0;
                                    // When either size is non-zero, both scale factors come from
                                    // the sizes, so a 0 on one axis gives a scale of 0 there.
                                    // Bounds of 200 by 100 with a width of 400 and height of 100
                                    // give m0 of 2 and m1 of 1.
                                    if (Math.Abs(he) > 0 || Math.Abs(wi) > 0)
                                    {
                                        m0 = wi / (double)(maxp2.x - minp.x);
                                        m1 = he / (double)(maxp2.y - minp.y);
                                    }
                                    int cx = 0;
                                    int cy = 0;

                                    // 基準点によってOffset調整
                                    var pm = kijyun < 0;
                                    // kijyun's low two bits pick the anchor inside the pattern: 1
                                    // is half the height, 2 the full height, 3 the center, and 0
                                    // the origin corner. A negative kijyun also shifts by gKabeW2
                                    // for 0, 1 and 2. Two's complement keeps the low bits, so -1
                                    // selects case 3.
                                    switch (kijyun & 3)
                                    {
                                        case 1:         // 底辺中央
                                            cy = (int)((maxp2.y - minp.y) / 2.0);
                                            if (pm)
                                            {
                                                cx -= gKabeW2;
                                            }
                                            break;
                                        case 2:         // 左下
                                            cy = maxp2.y - minp.y;
                                            if (pm)
                                            {
                                                cx -= gKabeW2;
                                                cy += gKabeW2;
                                            }
                                            break;
                                        case 3:         // 中央
                                            cx = (int)((maxp2.x - minp.x) / 2.0);
                                            cy = (int)((maxp2.y - minp.y) / 2.0);
                                            break;
                                        default:
                                            if (pm)
                                            {
                                                cx -= gKabeW2;    // 左下
                                                cy -= gKabeW2;
                                            }
                                            break;
                                    }
                                    // The transform is pushed for the pattern and popped right
                                    // after, so later drawing is not affected.
                                    dc.PushTransform(new System.Windows.Media.MatrixTransform(MulMatRot2DPattern(minp.x, minp.y, cx, cy, m0, m1, t0, t1, x0, y0)));
                                    this.DrawCadData(dc, parm);
                                    dc.Pop();
                                }
                            }
                        }
                        break;
                    }
                case 20:     // 3D部品(計画部・全景図用)
                    // patNo -2 marks a part whose layer lookup has failed, and such a part is
                    // skipped.
                    Bihin3DRec p3d = gBihin3DRec[gDraws[dp].infoIndex];
                    if (p3d.patNo != -2)
                    {
                        // The layer name is :x plus FileName with its last three characters
                        // replaced by esp, so part.abc is looked up as :xpart.esp.
                        string fname = p3d.FileName.Substring(0, p3d.FileName.Length - 3) + "esp";
                        short n = FindLayer(":x" + fname);
                        if (n < 0)
                        {
                            p3d.patNo = -2;
                        }
                        else
                        {
                            int x1 = gDraws[dp].point[0].x;
                            int y1 = gDraws[dp].point[0].y;
                            int x2 = gDraws[dp].point[1].x - gDraws[dp].point[0].x;
                            int y2 = gDraws[dp].point[1].y - gDraws[dp].point[0].y;
                            double x3 = Math.Sqrt(x2 * x2 + y2 * y2);
                            if (x3 >= 0.001)
                            {
                                // A positive wh sets the size; otherwise the record's own bounds
                                // are used, giving a scale of 1 on that axis.
                                int wi = p3d.wh.x > 0 ? p3d.wh.x : p3d.maxp.x - p3d.minp.x;
                                int he = p3d.wh.y > 0 ? p3d.wh.y : p3d.maxp.y - p3d.minp.y;
                                double co = x2 / x3;
                                double si = y2 / x3;
                                ESCadBlock dm = new ESCadBlock();
                                dm = gCad.clone();
                                dm.gRe = dm.gLayer[n].r;
                                // No bounds offset or anchor is applied here, so the pattern's own
                                // origin goes to the first point.
                                dc.PushTransform(new System.Windows.Media.MatrixTransform(MulMatRot2DPattern(0, 0, 0, 0, wi / (double)(p3d.maxp.x - p3d.minp.x), he / (double)(p3d.maxp.y - p3d.minp.y), co, si, x1, y1)));
                                this.DrawCadData(dc, dm);
                                dc.Pop();
                            }
                        }
                    }
                    break;
                default:
                    // Any other type, including 23 from GaikouDraw, is drawn as a blue outline 20
                    // units wide.
                    Pen pen1 = new Pen(Brushes.Blue, 20);
                    DrawLines(dc, dp, null, pen1);
                    break;
            }
        }

        /// <summary>
        /// Draws the render list of param in order; each gRe entry names a kind in fn and an index
        /// in idx into the matching array. Only lines (fn 1), and polylines (fn 5) with Flags bit 2
        /// set, are drawn; other kinds are passed over.
        /// </summary>
        private void DrawCadData(System.Windows.Media.DrawingContext dc, ESCadBlock param)
        {
            int ma = param.gRe.Length;
            for (int n = 0; n < ma; n++)
            {
                int fi = param.gRe[n].idx;
                short fn = param.gRe[n].fn;
                switch (fn)
                {
                    case 1: // Line
                        int d1 = param.gLn[fi].col;
                        byte r1 = (byte)(d1 / 65536);
                        byte g1 = (byte)(d1 / 256);
                        // The line colour unpacks col as in convColor, drawn with a 10-unit pen.
                        Pen pen = new Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(d1 & 0xFF), g1, r1)), 10);
                        var sp = new System.Windows.Point(param.gLn[fi].sp.x, param.gLn[fi].sp.y);
                        var ep = new System.Windows.Point(param.gLn[fi].ep.x, param.gLn[fi].ep.y);
                        dc.DrawLine(pen, sp, ep);
                        break;
                    case 5: // Polyline
                        // A flagged polyline becomes one closed, filled figure through po[0] to
                        // po[pn − 1], outlined in col and filled with fcol.
                        if ((param.gPl[fi].Flags & 2) != 0)
                        {
                            // 図形を作る
                            var sg = new System.Windows.Media.StreamGeometry();
                            using (var sc = sg.Open())
                            {
                                sc.BeginFigure(new System.Windows.Point(param.gPl[fi].po[0].x, param.gPl[fi].po[0].y), true, true);

                                for (int nn = 1; nn < param.gPl[fi].pn; nn++)
                                {
                                    var pt = new System.Windows.Point(param.gPl[fi].po[nn].x, param.gPl[fi].po[nn].y);
                                    sc.LineTo(pt, true, true);

                                }
                            }
                            int nd1 = param.gPl[fi].col;
                            byte nr1 = (byte)(nd1 / 65536);
                            byte ng1 = (byte)(nd1 / 256);
                            byte nb1 = (byte)(nd1 & 0xff);
                            var npen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(nb1, ng1, nr1)), 10);
                            int nd2 = param.gPl[fi].fcol;
                            byte nr2 = (byte)(nd2 / 65536);
                            byte ng2 = (byte)(nd2 / 256);
                            byte nb2 = (byte)(nd2 & 0xff);
                            dc.DrawGeometry(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(nb2, ng2, nr2)), npen, sg);

                        }
                        break;
                }
            }

        }
        /// <summary>
        /// Walks list ty from tail to head and draws each drawType 5 entry whose block type from
        /// GetBihinListType is below cDrawMax or below 3000; higher types are skipped. Every branch
        /// draws the same way.
        /// </summary>
        private void DrawBihin(System.Windows.Media.DrawingContext dc, short ty)
        {
            short dp = gDrawLinks[ty].root;
            if (dp == -1) return;
            while (gDraws[dp].nextLink != -1)
            {
                dp = gDraws[dp].nextLink;
            }
            while (dp != -1)
            {
                if ((gDraws[dp].drawType & 0x5F) == 5)   // 備品
                {
                    short no = GetBihinListType(gDraws[dp].drawSub);
                    if (no < cDrawMax)       // テーブル型備品
                    {
                        DrawData(dc, dp, true);

                    }
                    else if (no < 2000)    // ブロック型備品
                    {
                        DrawData(dc, dp, true);
                    }
                    else if (no == 2001)      // 線型ブロック
                    {
                        DrawData(dc, dp, true);
                    }
                    else if (no < 3000)      // オリジナル情報入り
                    {
                        DrawData(dc, dp, true);
                    }
                }
                dp = gDraws[dp].prevLink;
            }
        }
        /// <summary>
        /// Gives 0 for drawSub values below 200 and for values with no block record; otherwise it
        /// gives the block record's type.
        /// </summary>
        private short GetBihinListType(short ty)
        {
            if (ty < 200)  // 元からのテーブル型備品
            {
                return 0;    // 何もしない
            }
            else
            {
                short pos = GetBihinBlockIndex(ty);
                if (pos == -1)
                {
                    return 0;
                }
                else
                {
                    return gBihinBlockRec[pos].type;
                }
            }
        }

        // 備品図形ファイルのパスを取得する（備品フォルダ外を指す場合は null）
        private static string GetBihinPatternPath(string bpat)
        {
            // Resolves bpat against the pattern folder, with .. segments and rooted paths settled
            // by Path.GetFullPath, then accepts the result only if it lies under that folder,
            // compared case-insensitively. ..\x.esp resolves above the folder and gives null. A
            // null or empty bpat resolves to the folder itself, which lacks the trailing
            // separator, so it also gives null.
            string baseDir = Path.GetFullPath(Path.Combine(DATA_PATH, "備品")).TrimEnd(Path.DirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, bpat ?? ""));
            if (!fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }

        // 各CADファイルパラメータから備品ブロックレコード検索
        protected short GetBihinBlockIndex(short ty)
        {
            // Index of the first block record among the first iCount whose Number equals ty, or
            // -1.
            for (short n = 0; n < gBihinBlockRecDim.iCount; n++)
            {
                if (gBihinBlockRec[n].Number == ty)
                {
                    return n;
                }
            }
            return -1;
        }

        // 基準点(mx,my)を中心にした平行移動を原点(cx,cy)が(sx,sy)になるように移動する
        // →拡大縮小する→回転する→拡大縮小した分を元に戻す→平行移動する
        private System.Windows.Media.Matrix MulMatRot2DPattern(int mx, int my, int cx, int cy, double magx, double magy, double co, double si, int sx, int sy)
        {
            // Matrix.Multiply applies its first argument first, so a point is moved by (−mx, −my),
            // scaled by (magx, magy), moved by (−cx, −cy), rotated by (co, si) and finally moved
            // by (sx, sy); cy changes sign when magy is negative. With no offsets, scale 1, co 0,
            // si 1 and (sx, sy) = (100, 0), the point (10, 0) goes to (100, 10).
            if (magy < 0)
            {
                cy = -cy;
            }
            return System.Windows.Media.Matrix.Multiply(System.Windows.Media.Matrix.Multiply(System.Windows.Media.Matrix.Multiply(System.Windows.Media.Matrix.Multiply(new System.Windows.Media.Matrix(1, 0, 0, 1, -mx, -my), new System.Windows.Media.Matrix(magx, 0, 0, magy, 0, 0)), new System.Windows.Media.Matrix(1, 0, 0, 1, -cx, -cy)), new System.Windows.Media.Matrix(co, si, -si, co, 0, 0)), new System.Windows.Media.Matrix(1, 0, 0, 1, sx, sy));
        }
        // 計算用
        public void InitMinMax(POINTAPI minp, POINTAPI maxp)
        {
            // Starts the range inverted so the first point sets both corners; if no point is
            // added, min stays above max, which both getFitRect and DrawData check for.
            minp.x = int.MaxValue;
            minp.y = int.MaxValue;
            maxp.x = -int.MaxValue;
            maxp.y = -int.MaxValue;
        }

        /// <summary>
        /// Updates the objects passed in, so callers read the results back through minp and maxp.
        /// </summary>
        public void SetMinMax(POINTAPI minp, POINTAPI maxp, POINTAPI po)
        {
            if (minp.x > po.x) { minp.x = po.x; }
            if (minp.y > po.y) { minp.y = po.y; }
            if (maxp.x < po.x) { maxp.x = po.x; }
            if (maxp.y < po.y) { maxp.y = po.y; }
        }

        /// <summary>
        /// Widens minp and maxp by two corner points per render entry: the end points of a line or
        /// text, an area's left-top and right-bottom, a polyline's own bounding box, and a figure's
        /// start plus its width and height.
        /// </summary>
        public void getMinMax(ESCadBlock param, POINTAPI minp, POINTAPI maxp)
        {
            POINTAPI wk_p1 = new POINTAPI();
            POINTAPI wk_p2 = new POINTAPI();
            for (int n = 0; n < param.gRe.Length; n++)
            {
                int fi = param.gRe[n].idx;
                short fn = param.gRe[n].fn;
                switch (fn)
                {
                    case 1: // Line
                        wk_p1 = param.gLn[fi].sp;
                        wk_p2 = param.gLn[fi].ep;
                        break;
                    case 2:     // Text
                        wk_p1 = param.gTx[fi].sp;
                        wk_p2 = param.gTx[fi].ep;
                        break;
                    case 7:       // 四角
                        wk_p1 = new POINTAPI();
                        wk_p2 = new POINTAPI();
                        wk_p1.x = param.gAr[fi].area.left; ;
                        wk_p1.y = param.gAr[fi].area.top;
                        wk_p2.x = param.gAr[fi].area.Right;
                        wk_p2.y = param.gAr[fi].area.Bottom;
                        break;
                    case 5: // Polyline
                        wk_p1 = new POINTAPI();
                        wk_p2 = new POINTAPI();
                        wk_p1.x = param.gPl[fi].po[0].x;
                        wk_p1.y = param.gPl[fi].po[0].y;
                        wk_p2.x = wk_p1.x;
                        wk_p2.y = wk_p1.y;
                        // The polyline box starts at po[0] and grows over all pn points before
                        // being merged.
                        for (int m = 0; m < param.gPl[fi].pn; m++)
                        {
                            this.SetMinMax(wk_p1, wk_p2, param.gPl[fi].po[m]);
                        }
                        break;
                    case 8: //	図面枠
                        wk_p1 = new POINTAPI();
                        wk_p2 = new POINTAPI();
                        wk_p1.x = param.gFg[fi].sp.x;
                        wk_p1.y = param.gFg[fi].sp.y;
                        wk_p2.x = param.gFg[fi].sp.x + param.gFg[fi].width;
                        wk_p2.y = param.gFg[fi].sp.y + param.gFg[fi].height;
                        break;
                }
                this.SetMinMax(minp, maxp, wk_p1);
                this.SetMinMax(minp, maxp, wk_p2);
            }
        }
    }
}

/*
 * Reads an old binary drawing format by walking one byte buffer with a single cursor, bpos, that
 * every reader advances by exactly the bytes it consumed. The primitive readers decode
 * little-endian 2- and 4-byte integers and Shift_JIS strings. getUserStruct and getValue use
 * reflection to read a record's public fields in declaration order, recursing into nested records
 * and pre-sized arrays. The nested classes are the record layouts, so their field types and array
 * lengths fix how many bytes each record takes. ESCad and setESParam move a loaded CAD block
 * between objects by sharing field references.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 旧形式の図面ファイルの読み込み（レコードの定義と読み込み位置 bpos から読む関数）
    /// 数値はリトルエンディアン（Integer=2バイト、Long=4バイト）、文字列は Shift_JIS。
    /// 文字列は長さ（Integer）の後に本体、固定長文字列は長さの分だけ。
    /// レコードはフィールドを宣言順に読む。配列のフィールドは作ってある要素数だけ読む。
    /// </summary>
    class ESZFile
    {
        // 描画データの頂点番号の上限（point は 0～cDrawMax）
        public const short cDrawMax = 200;

        /// <summary>
        /// One decoder is shared by all string readers; the lengths in the file count bytes of this
        /// encoding, not characters.
        /// </summary>
        private static readonly Encoding sjis = Encoding.GetEncoding(932);

        // ファイルの中身と読み込み位置（0から）
        protected byte[] buf;
        /// <summary>
        /// Offset of the next unread byte in buf. Each reader advances it by what it consumed, so
        /// calls must follow the file's field order exactly; a read past the end of buf throws.
        /// </summary>
        protected int bpos;

        // Integer（2バイト）
        protected short getInteger()
        {
            // Low byte first, and the cast to short keeps the sign of the high byte: bytes 34 12
            // give 0x1234 = 4660, and FF FF give -1.
            short v = (short)(buf[bpos] | buf[bpos + 1] << 8);
            bpos += 2;
            return v;
        }

        // Long（4バイト）
        protected int getLong()
        {
            // Bytes 01 00 00 00 give 1; a last byte of 0x80 or more gives a negative value because
            // the shift by 24 reaches the int sign bit.
            int v = buf[bpos] | buf[bpos + 1] << 8 | buf[bpos + 2] << 16 | buf[bpos + 3] << 24;
            bpos += 4;
            return v;
        }

        // 可変長文字列（長さ＋本体）
        protected string getString()
        {
            // The prefix counts bytes, so a double-byte character takes two of them. A zero length
            // yields an empty string and moves bpos only past the prefix; a negative length makes
            // GetString throw.
            short len = getInteger();
            string s = sjis.GetString(buf, bpos, len);
            bpos += len;
            return s;
        }

        // 固定長文字列
        protected string getFixString(int len)
        {
            // There is no prefix: the caller gives the byte count, and any padding bytes inside
            // the field stay in the returned string.
            string s = sjis.GetString(buf, bpos, len);
            bpos += len;
            return s;
        }

        /// <summary>
        /// The array readers fill the given array in place, one value per element, so the array's
        /// existing length, not anything in the file, decides how many values are read.
        /// </summary>
        protected void getIntegerArray(ref short[] ar)
        {
            for (int n = 0; n < ar.Length; n++)
            {
                ar[n] = getInteger();
            }
        }

        protected void getLongArray(ref int[] ar)
        {
            for (int n = 0; n < ar.Length; n++)
            {
                ar[n] = getLong();
            }
        }

        /// <summary>
        /// Each element has its own length prefix, so the bytes consumed vary from element to
        /// element.
        /// </summary>
        protected void getStringArray(ref string[] ar)
        {
            for (int n = 0; n < ar.Length; n++)
            {
                ar[n] = getString();
            }
        }

        // レコード（またはレコードの配列）を読む
        protected void getUserStruct(object rec)
        {
            // An array passed in directly is filled element by element through getValue, using its
            // current length, instead of being read as a record.
            if (rec is Array ar)
            {
                getValue(ar.GetType(), ar);
                return;
            }
            // GetFields promises no order, so fields are sorted by metadata token to read them in
            // the order the class declares them, which must match the file. Only public instance
            // fields count, so properties such as RecordCount, and classes with no fields, consume
            // no bytes.
            foreach (FieldInfo f in rec.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(x => x.MetadataToken))
            {
                // The field's current value is passed on so that pre-sized arrays and existing
                // nested records are reused; the result is written back.
                f.SetValue(rec, getValue(f.FieldType, f.GetValue(rec)));
            }
        }

        private object getValue(Type ty, object cur)
        {
            // short and int go to the 2- and 4-byte readers and string to the prefixed reader; any
            // other non-array type is read as a nested record.
            if (ty == typeof(short)) return getInteger();
            if (ty == typeof(int)) return getLong();
            if (ty == typeof(string)) return getString();
            if (ty.IsArray)
            {
                // Arrays are never created here: cur must be the array the field already holds,
                // and its length sets the element count. A POINTAPI[cDrawMax + 1] field always
                // reads 201 points, 1608 bytes.
                Array ar = (Array)cur;
                for (int n = 0; n < ar.Length; n++)
                {
                    // Elements are handled like fields, so the null entries of a new record-typed
                    // array, such as a fresh POINTAPI[], each get a new instance.
                    ar.SetValue(getValue(ty.GetElementType(), ar.GetValue(n)), n);
                }
                return ar;
            }
            // A null nested record, such as AreaRec.area, is created with its parameterless
            // constructor before its fields are read; an existing one is filled in place.
            object rec = cur ?? Activator.CreateInstance(ty);
            getUserStruct(rec);
            return rec;
        }

        // 備品図形ファイルの図形をブロックに入れる
        protected void setESParam(ESCad param, ESCadBlock block)
        {
            // Copies each public field reference from param.gCad into block. Afterwards both
            // blocks share the same arrays and dimension records, so a change through one shows
            // through the other.
            foreach (FieldInfo f in typeof(ESCadBlock).GetFields())
            {
                f.SetValue(block, f.GetValue(param.gCad));
            }
        }

        // ★備品図形ファイル(.esp)：図面と同じ形式で、図形はCADブロック
        public class ESCad
        {
            /// <summary>
            /// LoadESP replaces this with the block the loader built, so the instance created here
            /// only serves until a file is loaded.
            /// </summary>
            public ESCadBlock gCad = new ESCadBlock();

            public void LoadESP(string path)
            {
                OldZumen oz = new OldZumen();
                oz.ZumenLoad(path);
                gCad = oz.gCad;
            }
        }

        public class POINTAPI
        {
            public int x;
            public int y;
        }

        public class RECT
        {
            public int left;
            public int top;
            public int Right;
            public int Bottom;
        }

        // 表の見出し（最大番号と件数）
        public class FileTempRec
        {
            /// <summary>
            /// Read as two 4-byte values, 8 bytes in all: iMax, then iCount.
            /// </summary>
            public int iMax;
            public int iCount;
        }

        // ★設計概要
        public class SekkeiGaiyoType_v4
        {
            /// <summary>
            /// Reads 14 + 7 + 9 = 30 length-prefixed strings, then 3 shorts.
            /// </summary>
            public string[] TextGaiyo = new string[14];
            public string[] TextSiyou = new string[7];
            public string[] Textgaibu = new string[9];
            public short[] TateguWaku = new short[3];
        }

        public class SekkeiGaiyoType_v8
        {
            public string[] TextGaiyo = new string[14];
            public string[] TextSiyou = new string[7];
            public string[] Textgaibu = new string[9];
            public short[] TateguWaku = new short[3];
            /// <summary>
            /// TextBorder is all this layout adds to SekkeiGaiyoType_v4: three more shorts, 6 bytes
            /// at the end.
            /// </summary>
            public short[] TextBorder = new short[3];
        }

        /// <summary>
        /// The same fields in the same order as SekkeiGaiyoType_v8, so both read identical bytes.
        /// </summary>
        public class SekkeiGaiyoType
        {
            public string[] TextGaiyo = new string[14];
            public string[] TextSiyou = new string[7];
            public string[] Textgaibu = new string[9];
            public short[] TateguWaku = new short[3];
            public short[] TextBorder = new short[3];
        }

        // ★描画リンク（描画データのリストの先頭）
        public class DrawLinkRec
        {
            public short root;
            public short Count;
        }

        // ★描画データ（前後の描画データとつながるリスト）
        public class DrawRec
        {
            public short drawType;
            public short drawSub;
            public short infoIndex;
            public short prevLink;
            public short nextLink;
            public short pointCount;
            /// <summary>
            /// All 201 points are always read, whatever pointCount holds, so a DrawRec takes 12 +
            /// 1608 = 1620 bytes.
            /// </summary>
            public POINTAPI[] point = new POINTAPI[cDrawMax + 1];
        }

        public class GridRec
        {
            public int module;
        }

        public class RoomRec
        {
            public string name;
            public POINTAPI NamePos;
            public int col;
            public short style;
            public short yukamap;
            public short Flag;
            public short jyouDisp;
            public int module;
        }

        public class TateguRec_v13
        {
            public short DrawIndex;
            public short type;
            public short maisu;
            public short width;
            public short height;
            public short kinzoku;
            public short Flag;
            public string mappingName;
            public short corner;
            public short sagari;
            public short SheetID;
            public short sheetCopyFlag;
        }

        public class TateguRec
        {
            public short DrawIndex;
            public short type;
            public short maisu;
            public short width;
            public short height;
            public short kinzoku;
            public short Flag;
            public string mappingName;
            public short corner;
            public short sagari;
            public short SheetID;
            public short sheetCopyFlag;
            /// <summary>
            /// kosyou is the only difference from TateguRec_v13: one more length-prefixed string at
            /// the end.
            /// </summary>
            public string kosyou;
        }

        public class bihinRec_v8
        {
            public short DrawIndex;
            public short SheetID;
            public short sheetCopyFlag;
        }

        public class BihinRec
        {
            public short DrawIndex;
            /// <summary>
            /// width and height are what this adds to bihinRec_v8. They are 4-byte values placed
            /// between DrawIndex and SheetID, so the two layouts differ by 8 bytes.
            /// </summary>
            public int width;
            public int height;
            public short SheetID;
            public short sheetCopyFlag;
        }

        public class BihinBlockRec
        {
            public short Number;
            public short type;
            public short kijyun;
            public string bpat;
        }

        public class Bihin3DRec
        {
            public string FileName;
            public short patNo;
            public POINTAPI wh;
            public POINTAPI minp;
            public POINTAPI maxp;
        }

        public class ZLineRec
        {
            public int col;
            public short w;
            public short sty;
            public short sm;
            public short em;
        }

        public class KabeRec
        {
            public short type;
            public short height;
        }

        public class KaidanRec
        {
            public short haba1;
        }

        public class NKaidanRec
        {
            public short cutlen;
            public short crd;
            /// <summary>
            /// cDrawMax * 2 + 1 = 401 shorts, 802 bytes, always read in full.
            /// </summary>
            public short[] dan = new short[cDrawMax * 2 + 1];
        }

        // 件数は呼び出し側が本体の前に読んで入れる（本体としては読まない）
        public class esSekisanTableType
        {
            /// <summary>
            /// This is a property, not a field, so getUserStruct skips it and the record reads no
            /// bytes.
            /// </summary>
            public short RecordCount { get; set; }
        }

        public class esBukkenRecType
        {
            public short KyoutuuCount { get; set; }
            public short DefSheetRecCount { get; set; }
        }

        // 変換で使わないデータ
        public class YaneRec { }
        public class NYaneRec { }
        public class NokiRec { }
        public class DoumaRec { }
        public class EntotuRec { }
        public class RoofWindRec { }
        public class NokiBaseRec { }
        public class NNokiBaseRec { }
        public class Obj3DRec { }
        public class HojyoRec { }
        public class SunpouRec { }
        public class RelMarkRec { }
        public class BihinListRec { }
        public class BihinTypeRec { }
        public class RitumenRec { }
        public class RoomTexture { }
        public class BookRec { }
        public class MesRec { }

        // ★CADブロック
        // 表の見出し（最大番号と件数）
        public class CadDimRec
        {
            /// <summary>
            /// 8 bytes: Max, then Cnt.
            /// </summary>
            public int Max;
            public int Cnt;
        }

        /// <summary>
        /// 24 bytes: two 8-byte points, a 4-byte col, then st and w.
        /// </summary>
        public class LineRec
        {
            public POINTAPI sp;
            public POINTAPI ep;
            public int col;
            public short st;
            public short w;
        }

        public class TextRec
        {
            public POINTAPI sp;
            public POINTAPI ep;
            /// <summary>
            /// The only variable-size field, so a TextRec's size depends on the byte length of its
            /// text.
            /// </summary>
            public string tx;
            public short fname;
            public short fsize;
            public short Align;
        }

        public class PolyRec
        {
            public short Flags;
            public short pn;
            /// <summary>
            /// As with DrawRec.point, all 201 entries are read whatever pn holds, giving 2 + 2 +
            /// 1608 + 4 + 4 + 2 = 1622 bytes.
            /// </summary>
            public POINTAPI[] po = new POINTAPI[cDrawMax + 1];
            public int col;
            public int fcol;
            public short w;
        }

        public class Poly2Rec
        {
            public short Lst;
        }

        // 描画の並び（fn: 1線 2文字 5ポリライン 7四角 8図面枠、idx: その表の番号）
        public class RendRec
        {
            public short fn;
            /// <summary>
            /// idx takes 4 bytes and the other fields 2 each, so 10 bytes per record.
            /// </summary>
            public int idx;
            public short attr;
            public short user;
        }

        public class AreaRec
        {
            /// <summary>
            /// Created on read if it is null; takes the 16 bytes of RECT's four ints.
            /// </summary>
            public RECT area;
        }

        public class LayerRec
        {
            public string name;
            public short refCnt;
            /// <summary>
            /// 201 entries of 10 bytes follow name and refCnt, so 2010 bytes for this array.
            /// </summary>
            public RendRec[] r = new RendRec[cDrawMax + 1];
        }

        public class FigRec
        {
            public POINTAPI sp;
            public int width;
            public int height;
        }

        /// <summary>
        /// The dimension records are created with the block, but each table array starts null. It
        /// must be allocated before getValue reads it, because its length sets how many entries are
        /// read.
        /// </summary>
        public class ESCadBlock
        {
            public CadDimRec gLnDim = new CadDimRec();
            public LineRec[] gLn;
            public CadDimRec gTxDim = new CadDimRec();
            public TextRec[] gTx;
            public CadDimRec gPlDim = new CadDimRec();
            public PolyRec[] gPl;
            public Poly2Rec[] gPl2;
            public CadDimRec gReDim = new CadDimRec();
            public RendRec[] gRe;
            public FileTempRec gFNameDim = new FileTempRec();
            public string[] gFName;
            public CadDimRec gArDim = new CadDimRec();
            public AreaRec[] gAr;
            public CadDimRec gLayerDim = new CadDimRec();
            public LayerRec[] gLayer;
            public CadDimRec gBookDim = new CadDimRec();
            public BookRec[] gBook;
            public CadDimRec gFgDim = new CadDimRec();
            public FigRec[] gFg;
            public CadDimRec gMeDim = new CadDimRec();
            public MesRec[] gMe;

            public ESCadBlock clone()
            {
                // MemberwiseClone copies field references only, so the clone shares every array
                // and dimension record with this block.
                return (ESCadBlock)MemberwiseClone();
            }
        }
    }
}

// Stand-in for WaterTrans.TypeLoader (no registry serves it): TypefaceInfo reads the vertical glyph substitutions and half-width adjustments from an OpenType font.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WaterTrans.TypeLoader
{
    /// <summary>
    /// OpenType / TrueType フォント（TTC も可）の GSUB・GPOS 表を読む。
    /// </summary>
    public class TypefaceInfo
    {
        private readonly byte[] data;
        private readonly Dictionary<string, int> tables = new Dictionary<string, int>();

        /// <summary>
        /// フォントのストリームと、TTC の場合のフォント番号から読む。
        /// </summary>
        public TypefaceInfo(Stream stream, int faceIndex)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                this.data = ms.ToArray();
            }
            int offset = 0;
            if (Tag(0) == "ttcf") offset = (int)UInt32(12 + 4 * faceIndex);
            int numTables = UInt16(offset + 4);
            for (int i = 0; i < numTables; i++)
            {
                int record = offset + 12 + 16 * i;
                this.tables[Tag(record)] = (int)UInt32(record + 8);
            }
        }

        /// <summary>
        /// 縦書き用の字形に置き換える変換（GSUB の vert / vrt2 の単独置換）を返す。
        /// </summary>
        public GlyphConverter GetVerticalGlyphConverter()
        {
            var map = new Dictionary<ushort, ushort>();
            foreach (var sub in Subtables("GSUB", 7, 1, "vert", "vrt2"))
            {
                int format = UInt16(sub);
                var coverage = Coverage(sub + UInt16(sub + 2));
                for (int i = 0; i < coverage.Count; i++)
                {
                    ushort glyph = coverage[i];
                    map[glyph] = format == 1 ? (ushort)(glyph + (short)UInt16(sub + 4)) : UInt16(sub + 6 + 2 * i);
                }
            }
            return new GlyphConverter(map);
        }

        /// <summary>
        /// 半角幅に詰める調整（GPOS の単独調整。縦書きは vhal、横書きは halt）を字形ごとに返す。値はフォント単位。
        /// </summary>
        public IDictionary<ushort, AdjustmentMetrics> GetHalfAdjustmentMetrics(bool isVertical)
        {
            var result = new Dictionary<ushort, AdjustmentMetrics>();
            foreach (var sub in Subtables("GPOS", 9, 1, isVertical ? "vhal" : "halt"))
            {
                int format = UInt16(sub);
                int valueFormat = UInt16(sub + 4);
                int size = 0;
                for (int bit = 0; bit < 8; bit++) if ((valueFormat & (1 << bit)) != 0) size += 2;
                var coverage = Coverage(sub + UInt16(sub + 2));
                for (int i = 0; i < coverage.Count; i++)
                {
                    int record = format == 1 ? sub + 6 : sub + 8 + size * i;
                    var metrics = new AdjustmentMetrics();
                    if ((valueFormat & 1) != 0) { metrics.XPlacement = (short)UInt16(record); record += 2; }
                    if ((valueFormat & 2) != 0) { metrics.YPlacement = (short)UInt16(record); record += 2; }
                    if ((valueFormat & 4) != 0) { metrics.XAdvance = (short)UInt16(record); record += 2; }
                    if ((valueFormat & 8) != 0) { metrics.YAdvance = (short)UInt16(record); }
                    result[coverage[i]] = metrics;
                }
            }
            return result;
        }

        /// <summary>
        /// 表（GSUB / GPOS）で、指定の機能に属する、指定の種類の参照表の副表の位置を返す。拡張の副表は中身を返す。
        /// </summary>
        private IEnumerable<int> Subtables(string table, int extensionType, int lookupType, params string[] features)
        {
            if (!this.tables.TryGetValue(table, out int start)) yield break;
            int featureList = start + UInt16(start + 6);
            int lookupList = start + UInt16(start + 8);
            var lookups = new SortedSet<int>();
            for (int i = 0; i < UInt16(featureList); i++)
            {
                int record = featureList + 2 + 6 * i;
                if (Array.IndexOf(features, Tag(record)) < 0) continue;
                int feature = featureList + UInt16(record + 4);
                for (int j = 0; j < UInt16(feature + 2); j++) lookups.Add(UInt16(feature + 4 + 2 * j));
            }
            foreach (int index in lookups)
            {
                int lookup = lookupList + UInt16(lookupList + 2 + 2 * index);
                int type = UInt16(lookup);
                for (int k = 0; k < UInt16(lookup + 4); k++)
                {
                    int sub = lookup + UInt16(lookup + 6 + 2 * k);
                    if (type == extensionType && UInt16(sub + 2) == lookupType) yield return sub + (int)UInt32(sub + 4);
                    else if (type == lookupType) yield return sub;
                }
            }
        }

        /// <summary>
        /// Coverage 表の字形を、その順番（Coverage Index）どおりに返す。
        /// </summary>
        private List<ushort> Coverage(int offset)
        {
            var glyphs = new List<ushort>();
            int count = UInt16(offset + 2);
            for (int i = 0; i < count; i++)
            {
                if (UInt16(offset) == 1)
                {
                    glyphs.Add(UInt16(offset + 4 + 2 * i));
                    continue;
                }
                int range = offset + 4 + 6 * i;
                for (int g = UInt16(range); g <= UInt16(range + 2); g++) glyphs.Add((ushort)g);
            }
            return glyphs;
        }

        private ushort UInt16(int offset) => (ushort)(this.data[offset] << 8 | this.data[offset + 1]);

        private uint UInt32(int offset) => (uint)UInt16(offset) << 16 | UInt16(offset + 2);

        private string Tag(int offset) => Encoding.ASCII.GetString(this.data, offset, 4);
    }

    /// <summary>
    /// 字形番号の置き換え表。
    /// </summary>
    public class GlyphConverter
    {
        private readonly Dictionary<ushort, ushort> map;

        public GlyphConverter(Dictionary<ushort, ushort> map)
        {
            this.map = map;
        }

        /// <summary>
        /// 置き換え先の字形番号を返す（置き換えが無ければそのまま）。
        /// </summary>
        public ushort Convert(ushort glyphIndex) => this.map.TryGetValue(glyphIndex, out ushort to) ? to : glyphIndex;
    }

    /// <summary>
    /// 字形の位置と送り幅の調整量（フォント単位）。
    /// </summary>
    public struct AdjustmentMetrics
    {
        public short XPlacement;
        public short YPlacement;
        public short XAdvance;
        public short YAdvance;
    }
}

/*
 * Builds binary drawing files in a MemoryStream with little-endian BinaryWriter helpers, writes
 * them to a temporary file and reads them back through OldZumen.ZumenLoad or
 * ESZFile.ESCad.LoadESP. Str writes a two-byte length followed by code page 932 bytes; Draw writes
 * one drawing record padded to cDrawMax + 1 point pairs. WriteZumen lays out a version-30 file in
 * the section order its comment lists, and the tests check the tables read, refusal of a truncated
 * file, the version-dependent end markers and a pattern file's lines and order. The writer is
 * reused within a test by clearing the stream.
 */
using System;
using System.IO;
using System.Text;
using IxbeZo.CadLib;
using Xunit;

namespace IxbeZo.Tests
{
    public class OldZumenTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file here; Dispose deletes it after each test.
        /// </summary>
        private readonly string path = Path.GetTempFileName();
        private readonly MemoryStream ms = new MemoryStream();
        private readonly BinaryWriter w;

        public OldZumenTests()
        {
            w = new BinaryWriter(ms);
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        // 長さ(2バイト)+Shift_JIS の文字列
        private void Str(string s)
        {
            // The length counts bytes, not characters: "畳" is one character but two bytes in code
            // page 932.
            byte[] b = Encoding.GetEncoding(932).GetBytes(s);
            w.Write((short)b.Length);
            w.Write(b);
        }

        private void Shorts(params short[] v)
        {
            foreach (short x in v) w.Write(x);
        }

        // 描画データ1件: drawType, drawSub, infoIndex, prevLink, nextLink, pointCount, point(0..cDrawMax)
        private void Draw(short type, short info, short prev, short next, params int[] xy)
        {
            // The point count is half the coordinate count, so eight ints give 4 points; drawSub
            // is always 0.
            Shorts(type, 0, info, prev, next, (short)(xy.Length / 2));
            // n runs from 0 to cDrawMax inclusive, so every record has the same size and unused
            // points are written as zeros.
            for (int n = 0; n <= ESZFile.cDrawMax; n++)
            {
                w.Write(n * 2 < xy.Length ? xy[n * 2] : 0);
                w.Write(n * 2 < xy.Length ? xy[n * 2 + 1] : 0);
            }
        }

        private byte[] Bytes()
        {
            // Flush first so bytes still buffered in the writer reach the stream.
            w.Flush();
            return ms.ToArray();
        }

        private OldZumen Load(byte[] data)
        {
            File.WriteAllBytes(path, data);
            OldZumen oz = new OldZumen();
            // ZumenLoad takes a path, so the bytes go through the temporary file.
            oz.ZumenLoad(path);
            return oz;
        }

        // 版、グリッド、マップ、部屋2件、積算、描画2件、描画リンク(12件まで)
        private void WriteZumen()
        {
            Shorts(17, 30);
            Shorts(13, 0, 0);
            w.Write(910);
            Shorts(31, 0, 0);
            Str("畳");
            Shorts(2);
            w.Write(1); w.Write(2);
            foreach (string name in new[] { "洋室", "和室\u0001@ＭＳ 明朝,12" })
            {
                Str(name);
                w.Write(1820); w.Write(-910);
                w.Write(0x00FF8040);
                Shorts(3, 0, 11, 1);
                w.Write(455);
            }
            // 積算テーブル: 件数は本体の前に一度だけ
            Shorts(15, 3);
            Shorts(6, 1);
            // A four-point square of side 1820 with infoIndex 0, no previous drawing (-1) and next
            // 1; the second links back to 0 with next -1.
            Draw(1, 0, -1, 1, 0, 0, 1820, 0, 1820, 1820, 0, 1820);
            Draw(1, 1, 0, -1, 0, 0, 910, 0, 910, 910);
            // The 11 is the last index: the loop below writes 12 link pairs, n from 0 to 11.
            Shorts(33, 11);
            for (short n = 0; n <= 11; n++)
            {
                // Entry 1 gets root 0 and 2, entry 11 gets root 1, and every other entry root -1,
                // matching the link assertions.
                Shorts(n == 1 ? (short)0 : n == 11 ? (short)1 : (short)-1, (short)(n == 1 ? 2 : 0));
            }
        }

        [Fact]
        public void ZumenLoadReadsEachSectionIntoItsTable()
        {
            WriteZumen();

            OldZumen oz = Load(Bytes());

            Assert.Equal(30, oz.gDataVersion);
            Assert.Equal(910, oz.gGridLayer[oz.gCurGridLayer].module);
            Assert.Equal(new[] { "畳" }, oz.gMaps);
            Assert.Equal(2, oz.gRoomRec.Length);
            Assert.Equal("和室\u0001@ＭＳ 明朝,12", oz.gRoomRec[1].name);
            Assert.Equal(-910, oz.gRoomRec[1].NamePos.y);
            Assert.Equal(0x00FF8040, oz.gRoomRec[1].col);
            Assert.Equal(11, oz.gRoomRec[1].Flag);
            Assert.Equal(455, oz.gRoomRec[1].module);
            Assert.Equal(2, oz.gDraws.Length);
            Assert.Equal(4, oz.gDraws[0].pointCount);
            Assert.Equal(1820, oz.gDraws[0].point[2].y);
            Assert.Equal(1, oz.gDraws[1].infoIndex);
            Assert.Equal(-1, oz.gDraws[1].nextLink);
            Assert.Equal(0, oz.gDrawLinks[1].root);
            // 描画リンクが12件しかないファイルでも16件目までそろう（読んだ件は残り、足りない分は空）
            Assert.Equal(16, oz.gDrawLinks.Length);
            Assert.Equal(1, oz.gDrawLinks[11].root);
            Assert.All(new[] { 12, 13, 14, 15 }, n => Assert.Equal(-1, oz.gDrawLinks[n].root));
        }

        [Fact]
        public void AFileThatStopsInsideARecordIsRefused()
        {
            WriteZumen();
            byte[] data = Bytes();
            // Dropping 3 bytes leaves one byte of the final four-byte link pair, so the file ends
            // inside that record.
            Array.Resize(ref data, data.Length - 3);

            // ZumenLoad lets the IndexOutOfRangeException out rather than returning a partly read
            // drawing.
            Assert.Throws<IndexOutOfRangeException>(() => Load(data));
        }

        [Fact]
        public void TheEndMarkerOfTheFilesVersionStopsReading()
        {
            // 版20: -2 は版19以降では終わりではない、-3 は版22より前の終わり
            Shorts(17, 20);
            Shorts(-2);
            Shorts(13, 0, 0);
            w.Write(600);
            Shorts(-3);
            // This lone 13 has no body, so reading past -3 would run off the end; the grid of 600
            // shows reading stopped at the marker.
            Shorts(13);

            OldZumen oz = Load(Bytes());

            Assert.Equal(600, oz.gGridLayer[0].module);

            // 版18より前は同じ表が二度出たところで終わる
            ms.SetLength(0);
            ms.Position = 0;
            Shorts(17, 10);
            Shorts(13, 0, 0);
            w.Write(600);
            Shorts(17, 40);
            Shorts(13);

            oz = Load(Bytes());

            // Version 10 survives, so the second version section ended reading instead of
            // replacing it with 40.
            Assert.Equal(10, oz.gDataVersion);
        }

        [Fact]
        public void APatternFileIsReadAsTheCadBlockOfADrawing()
        {
            Shorts(37);
            w.Write(Encoding.ASCII.GetBytes("VERS"));
            Shorts(3);
            w.Write(Encoding.ASCII.GetBytes("V3DT"));
            // 線2本
            w.Write(1); w.Write(2);
            for (int n = 0; n < 2; n++)
            {
                w.Write(0); w.Write(0); w.Write(100 * n); w.Write(50);
                w.Write(0x0000FF);
                Shorts(1, 2);
            }
            w.Write(0); w.Write(0);     // 文字
            w.Write(0); w.Write(0);     // ポリライン
            // 描画の並び2件
            w.Write(1); w.Write(2);
            for (int n = 0; n < 2; n++)
            {
                // Each entry starts with a 1, read back as fn, followed by its index n.
                Shorts(1);
                w.Write(n);
                Shorts(0, 0);
            }
            w.Write(0); w.Write(0);     // フォント名
            w.Write(0); w.Write(0);     // 四角
            w.Write(0); w.Write(0);     // レイヤ
            Shorts(0, 0);
            w.Write(0); w.Write(0);     // ブック
            w.Write(0); w.Write(0);     // 図面枠
            // The block closes with "END ", followed by a version section of 0.
            w.Write(Encoding.ASCII.GetBytes("END "));
            Shorts(17, 0);
            File.WriteAllBytes(path, Bytes());

            ESZFile.ESCad esp = new ESZFile.ESCad();
            // LoadESP puts the pattern's lines and drawing order into esp.gCad.
            esp.LoadESP(path);

            Assert.Equal(2, esp.gCad.gLn.Length);
            Assert.Equal(100, esp.gCad.gLn[1].ep.x);
            Assert.Equal(0x0000FF, esp.gCad.gLn[1].col);
            Assert.Equal(2, esp.gCad.gLn[1].w);
            Assert.Equal(new[] { 0, 1 }, Array.ConvertAll(esp.gCad.gRe, r => r.idx));
            Assert.Equal(1, esp.gCad.gRe[1].fn);
        }
    }
}

/*
 * Applies pixel effects to WPF bitmaps through two byte buffers kept as fields: pixelArray, the
 * working image, and flameArray, a second layer with the same layout. Load methods set width,
 * height, stride and bytes per pixel from a BitmapSource and fill one or both buffers. Private
 * filters then rewrite pixelArray in place, and ProccessedImage wraps it back into a bitmap.
 * ColorPencil and GetColorPencilForThread whiten the line-art pixels, run mosaic, noise, diagonal
 * smoothing and blur, then put the line art back. State persists between calls, so a load must
 * come before any processing call.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IxbeZo.Utils;

namespace IxbeZo.Utils
{
   public class ImageProc
   {
        /// <summary>
        /// Width and height in pixels, set by the load methods; every filter loops over these.
        /// </summary>
        private int pWidth;
        private int pHeight;
        /// <summary>
        /// Bytes per row, computed as (width * bitsPerPixel + 7) / 8 with no padding; a
        /// 100-pixel-wide 32-bit image gives 400.
        /// </summary>
        private int stride;
        /// <summary>
        /// Bytes per pixel, rounded up, so 32 bits gives 4. Filters treat bytes 0–2 as color and
        /// byte 3 as alpha, so several methods assume at least 4.
        /// </summary>
        private int bpp;
        /// <summary>
        /// Working image buffer that the filters rewrite in place and ProccessedImage wraps.
        /// </summary>
        private byte[] pixelArray;

        /// <summary>
        /// Second buffer with the same layout: line art kept apart, a layer to composite, or a
        /// saved copy, depending on which method filled it.
        /// </summary>
        private byte[] flameArray;

        /// <summary>
        /// Last bitmap built by ProccessedImage.
        /// </summary>
        private BitmapSource ret;

        //コンストラクタ
        public ImageProc()
        {
        }

        //グレースケール
        private void Grey()
        {
            byte[] tmp = new byte[4];
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;
                    tmp[0] = pixelArray[k];
                    tmp[1] = pixelArray[k + 1];
                    tmp[2] = pixelArray[k + 2];
                    // Weights each of the three color bytes by 0.333 and truncates, so pure white
                    // 255,255,255 becomes 254; alpha is left as is.
                    tmp[3] = (byte) (0.333 * tmp[2] + 0.333 * tmp[1] + 0.333 * tmp[0]);
                    pixelArray[k] = tmp[3];
                    pixelArray[k + 1] = tmp[3];
                    pixelArray[k + 2] = tmp[3];
                }
            }
        }

        //セピアカラー
        private void SepiaColor()
        {

            int t = 0;
            byte[] tmp = new byte[4];
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;
                    tmp[0] = pixelArray[k];
                    tmp[1] = pixelArray[k + 1];
                    tmp[2] = pixelArray[k + 2];
                    // t is the truncated mean. Bytes 0, 1 and 2 become 0.55t, 0.8t and t, which
                    // read as blue, green and red in the Pbgra32 output; for example, t = 200
                    // gives 110, 160, 200.
                    t = (int) (0.33 * tmp[0] + 0.33 * tmp[1] + 0.33 * tmp[2]);
                    pixelArray[k] = (byte) (0.55 * t);
                    pixelArray[k + 1] = (byte) (0.8 * t);
                    pixelArray[k + 2] = (byte) t;
                }
            }
        }

        //線画(白黒反転）
        private void Hatch(int LIY)
        {
            // Reads come from this snapshot, so pixels already smoothed do not feed later ones.
            byte[] src = new byte[stride*pHeight];
            Buffer.BlockCopy(pixelArray, 0, src, 0, pixelArray.Length);

            int Rsum;
            int t;
            // Half-length of the smoothing line, forced to be odd: LIY 30 on a 600-row image gives
            // 600 / 60 = 10, raised to 11. An LIY of zero throws DivideByZeroException.
            int hatch = pHeight / (2 *LIY);
            if (hatch % 2 == 0)
            {
                hatch++;
            }
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;

                    // Pixels within hatch of any edge are left unchanged, so every window stays
                    // inside the image.
                    if (x >= hatch && x < pWidth - hatch && y >= hatch && y < pHeight - hatch)
                    {
                        Rsum = 0;

                        for (int kouho2 = y - hatch; kouho2 <= y + hatch; kouho2++)
                        {
                            for (int kouho1 = x - hatch; kouho1 <= x + hatch; kouho1++)
                            {
                                // The test dx + dy == 0 keeps only the anti-diagonal through (x,
                                // y), from lower left to upper right. That line holds 2*hatch+1
                                // pixels, and their mean is taken below.
                                if ((kouho1 - x)+(kouho2 - y)==0 && kouho1 >= 0 && kouho1 < pWidth && kouho2 >=0 && kouho2 < pHeight)
                                {
                                    int k2 = stride * kouho2 + bpp * kouho1;
                                    // Only byte 0 of each pixel is sampled, and its mean is
                                    // written to all three color bytes, so the result is grey.
                                    t = src[k2];
                                    Rsum += t;
                                }
                            }
                        }
                        pixelArray[k] = (byte) (Rsum / (2 * hatch + 1));
                        pixelArray[k + 1] = (byte) (Rsum / (2 * hatch + 1));
                        pixelArray[k + 2] = (byte) (Rsum / (2 * hatch + 1));


                    }
                }
            }
        }

        //線画（色付き）
        private void ColorHatch(int LIY)
        {
            byte[] src = new byte[stride*pHeight];
            Buffer.BlockCopy(pixelArray, 0, src, 0, pixelArray.Length);

            int[] Rsum = new int[3];
            int[] t = new int[3];
            int hatch = pHeight / (2 *LIY);
            if (hatch % 2 == 0)
            {
                hatch++;
            }

            // Unlike Hatch, the half-length is capped at 21, so at most 43 pixels are averaged per
            // channel.
            if (hatch > 21)
            {
                hatch = 21;
            }
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;

                    if (x >= hatch && x < pWidth - hatch && y >= hatch && y < pHeight - hatch)
                    {
                        Rsum[0] = 0;
                        Rsum[1] = 0;
                        Rsum[2] = 0;

                        for (int kouho2 = y - hatch; kouho2 <= y + hatch; kouho2++)
                        {
                            for (int kouho1 = x - hatch; kouho1 <= x + hatch; kouho1++)
                            {
                                if ((kouho1 - x)+(kouho2 - y)==0 && kouho1 >= 0 && kouho1 < pWidth && kouho2 >=0 && kouho2 < pHeight)
                                {
                                    int k2 = stride * kouho2 + bpp * kouho1;
                                    // Each color byte is summed separately, which keeps the color.
                                    t[0] = src[k2];
                                    Rsum[0] = Rsum[0] + t[0];
                                    t[1] = src[k2 + 1];
                                    Rsum[1] = Rsum[1] + t[1];
                                    t[2] = src[k2 + 2];
                                    Rsum[2] = Rsum[2] + t[2];
                                }
                            }
                        }
                        pixelArray[k] = (byte) (Rsum[0] / (2 * hatch + 1));
                        pixelArray[k + 1] = (byte) (Rsum[1] / (2 * hatch + 1));
                        pixelArray[k + 2] = (byte) (Rsum[2] / (2 * hatch + 1));


                    }
                }
            }
        }

        //ホワイトノイズ
        private void WhiteNoise(double k)
        {
            double P;
            byte[] t = new byte[2];
            var rndm = new Random();
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int n = stride * y + bpp * x;
                    t[0] = (byte) ((pixelArray[n] + pixelArray[n + 1] + pixelArray[n + 2]) / 3);
                    // The chance of turning white grows with darkness. With k = 0.5, a black pixel
                    // has P = 0.5 and a white one 0; k of 1 or more gives no noise.
                    P = (1 - k) * (1 - t[0] / 255.0);
                    if (rndm.NextDouble() < P)
                    {
                        // Only the color bytes are set to 255; alpha is kept.
                        pixelArray[n] = 255;
                    pixelArray[n + 1] = 255;
                    pixelArray[n + 2] = 255;
                    }
                }
            }
        }

        //ポスタリゼーション
        void Poster(int q)
        {
            int ii;
            int jj;
            int kk;

            byte[] tmp = new byte[3];
            // A q above 255 leaves the image unchanged; a q of zero throws DivideByZeroException
            // at the next line.
            if (q > 255)
            {

                return;
            }

            // Example: q = 4 gives w = 63 and the bands [0,63), [63,126), [126,189) and [189,252),
            // mapped to their midpoints 31, 94, 157 and 220. Values 252–255 match no band and stay
            // as they are.
            int w = (255 / q);
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int n = stride * y + bpp * x;
                    tmp[0] = pixelArray[n];
                    tmp[1] = pixelArray[n + 1];
                    tmp[2] = pixelArray[n + 2];

                    // A replaced value is its band's midpoint, which is below jj, so later bands,
                    // which start at jj or above, never match it again.
                    for (int k = 0; k < q; k++)
                    {
                        ii = k * w;
                        jj = (k + 1) * w;
                        kk = (ii + jj) / 2;
                        if (ii <= tmp[0] && tmp[0] < jj)
                        {
                            tmp[0] = (byte) kk;
                        }

                        if (ii <= tmp[1] && tmp[1] < jj)
                        {
                            tmp[1] = (byte) kk;
                        }

                        if (ii <= tmp[2] && tmp[2] < jj)
                        {
                            tmp[2] = (byte) kk;
                        }
                    }

                    pixelArray[n] = (byte)tmp[0];
                    pixelArray[n + 1] = (byte)tmp[1];
                    pixelArray[n + 2] = (byte)tmp[2];
                }
            }
        }
  
        //擬似的に入力した画像値をRGB→BGRにする
        private void rotRGB()
        {
            byte[] temp = new byte[3];

            for (int j = 0; j < pHeight; j++)
            {
                for (int i = 0; i < pWidth; i++)
                {
                    // Moves the bytes (a, b, c) to (c, a, b): byte 2 goes to 0, byte 0 goes to 1,
                    // and byte 1 goes to 2.
                    int l = stride * j + bpp * i;
                    temp[0] = pixelArray[l];
                    temp[1] = pixelArray[l + 1];
                    temp[2] = pixelArray[l + 2];

                    pixelArray[l] = temp[2];
                    pixelArray[l + 1] = temp[0];
                    pixelArray[l + 2] = temp[1];
                }
            }
        }

        //モザイク
        private void Mosaic(int s)
        {
            int[] midiff = new int[3];

            byte[] input = new byte[stride*pHeight];
            Buffer.BlockCopy(pixelArray, 0, input, 0, pixelArray.Length);
            // Blocks start only while i < pHeight - s and j < pWidth - s, so the last rows and
            // columns stay as they are. With height 10 and s = 3, blocks start at rows 0, 3 and 6,
            // and row 9 is untouched.
            for (int i = 0; i < pHeight - s; i += s)
            {
                for (int j = 0; j < pWidth - s; j += s)
                {
                    midiff[0] = 0;
                    midiff[1] = 0;
                    midiff[2] = 0;

                    for (int y = i; y < i + s; y++)
                    {
                        for (int x = j; x < j + s; x++)
                        {
                            int n = stride * y + bpp * x;
                            if (x >= 0 && y >= 0 && x < pWidth && y < pHeight)
                            {

                                midiff[0] += input[n];
                                midiff[1] += input[n + 1];
                                midiff[2] += input[n + 2];
                            }
                        }
                    }

                    // Divides by the full s*s count; every block lies inside the image, so the
                    // bounds checks above never skip a pixel.
                    midiff[0] /= (s * s);
                    midiff[1] /= (s * s);
                    midiff[2] /= (s * s);

                    for (int yy = i; yy < i + s; yy++)
                    {
                        for (int xx = j; xx < j + s; xx++)
                        {
                            int n = stride * yy + bpp * xx;
                            if (xx >= 0 && yy >= 0 && xx < pWidth && yy < pHeight)
                            {
                                pixelArray[n] = (byte)midiff[0];
                                pixelArray[n + 1] = (byte)midiff[1];
                                pixelArray[n + 2] = (byte)midiff[2];
                            }
                        }
                    }
                }
            }
        }

        //ガウシアンノイズ
        private void GaussianFilter()
        {
            // Snapshot, so each output uses only the original neighbors.
            byte[] src = new byte[stride * pHeight];
            Buffer.BlockCopy(pixelArray, 0, src, 0, pixelArray.Length);

            byte[] pixel_x1 = new byte[9];
            byte[] pixel_x2 = new byte[9];
            byte[] pixel_x3 = new byte[9];

            double[] tmp = new double[6];


            // Starts and stops two pixels from every edge, which is the kernel's reach; border
            // pixels are unchanged.
            for (int y = 2; y < pHeight - 2; y++)
            {
                for (int x = 2; x < pWidth - 2; x++)
                {
                    int k = stride * y + bpp * x;

                    pixel_x1[0] = src[k - bpp * 2];
                    pixel_x1[1] = src[k - bpp];
                    pixel_x1[2] = src[k];
                    pixel_x1[3] = src[k + bpp];
                    pixel_x1[4] = src[k + bpp * 2];
                    pixel_x1[5] = src[k - stride * 2];
                    pixel_x1[6] = src[k - stride];
                    pixel_x1[7] = src[k + stride];
                    pixel_x1[8] = src[k + stride * 2];

                    // The weights 1/16, 4/16, 6/16, 4/16, 1/16 sum to 1 and are applied along the
                    // row (tmp[0]) and the column (tmp[1]) through the pixel. The mean of the two
                    // is a cross-shaped blur, not a full 5×5 one, and a flat area of 100 stays
                    // 100.
                    tmp[0] = 0.0625 * pixel_x1[0] + 0.25 * pixel_x1[1] + 0.375 * pixel_x1[2] +
                             0.25 * pixel_x1[3] + 0.0625 * pixel_x1[4];
                    tmp[1] = 0.0625 * pixel_x1[5] + 0.25 * pixel_x1[6] + 0.375 * pixel_x1[2] +
                             0.25 * pixel_x1[7] + 0.0625 * pixel_x1[8];

                    pixel_x2[0] = src[k + 1 - bpp * 2];
                    pixel_x2[1] = src[k + 1 - bpp];
                    pixel_x2[2] = src[k + 1];
                    pixel_x2[3] = src[k + 1 + bpp];
                    pixel_x2[4] = src[k + 1 + bpp * 2];
                    pixel_x2[5] = src[k + 1 - stride * 2];
                    pixel_x2[6] = src[k + 1 - stride];
                    pixel_x2[7] = src[k + 1 + stride];
                    pixel_x2[8] = src[k + 1 + stride * 2];

                    tmp[2] = 0.0625 * pixel_x2[0] + 0.25 * pixel_x2[1] + 0.375 * pixel_x2[2] +
                             0.25 * pixel_x2[3] + 0.0625 * pixel_x2[4];
                    tmp[3] = 0.0625 * pixel_x2[5] + 0.25 * pixel_x2[6] + 0.375 * pixel_x2[2] +
                             0.25 * pixel_x2[7] + 0.0625 * pixel_x2[8];


                    pixel_x3[0] = src[k + 2 - bpp * 2];
                    pixel_x3[1] = src[k + 2 - bpp];
                    pixel_x3[2] = src[k + 2];
                    pixel_x3[3] = src[k + 2 + bpp];
                    pixel_x3[4] = src[k + 2 + bpp * 2];
                    pixel_x3[5] = src[k + 2 - stride * 2];
                    pixel_x3[6] = src[k + 2 - stride];
                    pixel_x3[7] = src[k + 2 + stride];
                    pixel_x3[8] = src[k + 2 + stride * 2];

                    tmp[4] = 0.0625 * pixel_x3[0] + 0.25 * pixel_x3[1] + 0.375 * pixel_x3[2] +
                             0.25 * pixel_x3[3] + 0.0625 * pixel_x3[4];
                    tmp[5] = 0.0625 * pixel_x3[5] + 0.25 * pixel_x3[6] + 0.375 * pixel_x3[2] +
                             0.25 * pixel_x3[7] + 0.0625 * pixel_x3[8];

                    // Only the three color bytes are written; alpha keeps its value.
                    pixelArray[k] = (byte) ((tmp[0] + tmp[1]) / 2);
                    pixelArray[k + 1] = (byte) ((tmp[2] + tmp[3]) / 2);
                    pixelArray[k + 2] = (byte) ((tmp[4] + tmp[5]) / 2);

                }
            }
        }

        //黒縁取りを除去しflameArrayに保存
        private void ExtraBlack(int Level,int Sigma)
        {
            // Starts all white, so bytes left at 255 mean there is no line art at that pixel.
            flameArray = new byte[stride*pHeight];
            for (int i = 0; i < flameArray.Length; i++)
            {
                flameArray[i] = 255;
            }

            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;
                    int L;
                    L = (pixelArray[k] + pixelArray[k + 1] + pixelArray[k + 2]) / 3;
                    // Dark, nearly grey pixels are moved out. For example, (30, 30, 40) has L = 33
                    // and a mean squared deviation of (9 + 9 + 49) / 3 ≈ 22.3, so it qualifies
                    // when L ≤ Level and Sigma > 22.3.
                    if (L <= Level)
                    {//L*aL*bの差分二乗総和が*以下ならば、
                        if ((Math.Pow(pixelArray[k + 0] - L, 2) + Math.Pow(pixelArray[k + 1] - L, 2) + Math.Pow(pixelArray[k + 2] - L, 2)) / 3 < Sigma)
                        {
                            // Copies all four bytes, alpha included, so bpp must be at least 4;
                            // the source pixel then becomes opaque white.
                            flameArray[k] = pixelArray[k];
                            flameArray[k + 1] = pixelArray[k + 1];
                            flameArray[k + 2] = pixelArray[k + 2];
                            flameArray[k + 3] = pixelArray[k + 3];
                            pixelArray[k] = 255;
                            pixelArray[k + 1] = 255;
                            pixelArray[k + 2] = 255;
                            pixelArray[k + 3] = 255;
                        }
                    }
                }
            }
        }

        //縁取りに影を追加（flameArrayの縁取りを0.2倍の値でpixelArrayに与える）
        private void ExtenBlack()
        {
            for (int i = 0; i < flameArray.Length; i++)
            {
                // Works byte by byte over the whole buffer, alpha included: any byte other than
                // 255 is darkened to a fifth, so 50 becomes 10.
                if (flameArray[i] != 255)
                {
                    pixelArray[i] = (byte) (flameArray[i] * 0.2);
                }
            }
        }

        //出力表示
        public BitmapSource ProccessedImage
        {
            get
            {

                // Builds a new bitmap at 96 dpi on each read, always labelled Pbgra32 with the
                // current stride, whatever the source format was.
                ret = BitmapSource.Create(pWidth, pHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null, pixelArray, stride);

                return ret;
            }
        }

        //flameArrayに保存している線画の情報をpixelArrayから除去
        private void removeFlame()
        {
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;
                    // A pixel counts as line art when any color byte in flameArray is not 255;
                    // there, pixelArray is set to opaque white so the filters work without the
                    // lines.
                    if (flameArray[k] != 255 || flameArray[k + 1] != 255 || flameArray[k + 2] != 255)
                    {
                        pixelArray[k] = 255;
                        pixelArray[k + 1] = 255;
                        pixelArray[k + 2] = 255;
                        pixelArray[k + 3] = 255;
                    }
                }
            }
        }

        //flameArrayに保存している線画の情報をpixelArrayに与える
        private void AddFlame()
        {
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;
                    // Uses the same test as removeFlame and copies the stored line-art pixel,
                    // alpha included, back over the filtered result.
                    if (flameArray[k] != 255 || flameArray[k + 1] != 255 || flameArray[k + 2] != 255)
                    {
                        pixelArray[k] = flameArray[k];
                        pixelArray[k + 1] = flameArray[k + 1];
                        pixelArray[k + 2] = flameArray[k + 2];
                        pixelArray[k + 3] = flameArray[k + 3];
                    }
                }
            }
        }

        //ベイヤー方式ディザ法 濃淡を8bit値から4bitそれを2行列に並べる
        private void Bayerhalftone()
        {
            // 4×4 threshold matrix holding 0–15; each entry times 16, plus 8, gives thresholds
            // from 8 to 248.
            int[,] Bayer = {{0, 8, 2, 10}, {12, 4, 14, 6}, {3, 11, 1, 9}, {15, 7, 13, 5}};
            // Tiles stop before the last four rows and columns, which are left as they are.
            for (int j = 0; j < pHeight - 4; j += 4)
            {
                for (int i = 0; i < pWidth - 4; i += 4)
                {
                    int n = stride * j + bpp * i;
                    for (int y = 0; y < 4; y++)
                    {
                        for (int x = 0; x < 4; x++)
                        {
                            int k = stride * y + bpp * x;
                            // Indexed as Bayer[x, y], and only byte 0 of each pixel is tested and
                            // set. Example: a value of 100 becomes 255 at x = 0, y = 0 (threshold
                            // 8) but 0 at x = 1, y = 0 (Bayer[1,0] = 12, threshold 200).
                            if (pixelArray[n + k] < Bayer[x, y] * 16 + 8)
                            {
                                pixelArray[n + k] = 0;
                            }
                            else
                            {
                                pixelArray[n + k] = 255;
                            }
                        }
                    }
                }
            }
        }



        //flameArrayに保存した画像の不透明な部分をpixelArrayに与える
        private void CompsiteImage()
        {
            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int k = stride * y + bpp * x;
                    // Any flameArray pixel with nonzero alpha overwrites pixelArray's color bytes
                    // outright, without blending; pixelArray's alpha is kept.
                    if (flameArray[k + 3] != 0)
                    {
                        pixelArray[k] = flameArray[k];
                        pixelArray[k + 1] = flameArray[k + 1];
                        pixelArray[k + 2] = flameArray[k + 2];
                    }
                }
            }
        }

        public BitmapSource ColorPencil(BitmapSource bs,BitmapSource mbs)
        {
            pWidth = bs.PixelWidth;
            pHeight = bs.PixelHeight;
            // Stride and size come from bs and are also used to read mbs, so mbs is read as if it
            // had bs's size and format.
            stride = (bs.PixelWidth * bs.Format.BitsPerPixel + 7) / 8;
            bpp = (bs.Format.BitsPerPixel + 7) / 8;
            pixelArray = new byte[stride * pHeight];
            bs.CopyPixels(pixelArray, stride, 0);

            flameArray = new byte[stride * pHeight];
            mbs.CopyPixels(flameArray, stride, 0);
            // Order matters: line art is whitened out first so that mosaic, noise, hatching and
            // blur do not spread it, and AddFlame lays it back on top at the end.
            removeFlame();
            Mosaic(3);
            WhiteNoise(0.5);
            ColorHatch(30);
            GaussianFilter();
            AddFlame();

            return ProccessedImage;
        }

        public void SetColorPencil(BitmapSource bs, BitmapSource mbs)
        {
            // Loads the same state as ColorPencil without processing it; GetColorPencilForThread
            // then runs the pipeline.
            pWidth = bs.PixelWidth;
            pHeight = bs.PixelHeight;
            stride = (bs.PixelWidth * bs.Format.BitsPerPixel + 7) / 8;
            bpp = (bs.Format.BitsPerPixel + 7) / 8;
            pixelArray = new byte[stride * pHeight];
            bs.CopyPixels(pixelArray, stride, 0);
            flameArray = new byte[stride * pHeight];
            mbs.CopyPixels(flameArray, stride, 0);
        }

        //flameArrayにpixelArrayを移してからpixelArrayにbsのデータを入力
        public void SetColorPencil(BitmapSource bs)
        {
            // Nothing happens until a load method has filled pixelArray.
            if (pixelArray == null)
            {
                return;
            }
            // Saves the current image into the existing flameArray, which must already be
            // allocated and at least as long. pixelArray is then reloaded from bs using the stored
            // stride and height, not bs's own size.
            pixelArray.CopyTo(flameArray, 0);
            pixelArray = new byte[stride * pHeight];
            bs.CopyPixels(pixelArray, stride, 0);
        }

        public void TransferImageToBase(BitmapSource cover)
        {
            // Resets the layout from cover but keeps pixelArray, so a base image with the same
            // layout must already be loaded; cover's opaque pixels are then copied onto it.
            pWidth = cover.PixelWidth;　
            pHeight = cover.PixelHeight;
            stride = (cover.PixelWidth * cover.Format.BitsPerPixel + 7) / 8; //1ラインのバイト数
            bpp = (cover.Format.BitsPerPixel + 7) / 8; //1ピクセルのバイト数
            flameArray = new byte[stride * pHeight];
            cover.CopyPixels(flameArray, stride, 0);
            CompsiteImage();
            
        }

        public void TransferImageToBase(BitmapSource baseImage, BitmapSource coverImage)
        {
            // Both images are read with coverImage's layout.
            pWidth = coverImage.PixelWidth;
            pHeight = coverImage.PixelHeight;
            stride = (coverImage.PixelWidth * coverImage.Format.BitsPerPixel + 7) / 8; //1ラインのバイト数
            bpp = (coverImage.Format.BitsPerPixel + 7) / 8; //1ピクセルのバイト数
            pixelArray = new byte[stride * pHeight];
            baseImage.CopyPixels(pixelArray, stride, 0);
            flameArray = new byte[stride * pHeight];
            coverImage.CopyPixels(flameArray, stride, 0);

            CompsiteImage();
            // Copies the composite into flameArray as well, so both buffers hold the same result
            // afterwards.
            Buffer.BlockCopy(pixelArray, 0, flameArray, 0, pixelArray.Length);
        }

        public byte[] GetPixelArray()
        {
            // Returns the live buffer, not a copy, so changes made by the caller alter this
            // instance's image.
            return pixelArray;
        }

        public byte[] GetFlameArray()
        {
            // Likewise returns the live second buffer.
            return flameArray;
        }

        //マルチスレッド処理用
        public byte[] GetColorPencilForThread()
        {
            // Runs the ColorPencil steps on buffers set beforehand, for example by
            // SetColorPencil(bs, mbs), and returns pixelArray itself.
            removeFlame();
            Mosaic(3);
            WhiteNoise(0.5);
            ColorHatch(30);
            GaussianFilter();
            AddFlame();
            return pixelArray;
        }

        public BitmapSource Grey(BitmapSource bs)
        {
            pWidth = bs.PixelWidth;
            pHeight = bs.PixelHeight;
            stride = (bs.PixelWidth * bs.Format.BitsPerPixel + 7) / 8;
            bpp = (bs.Format.BitsPerPixel + 7) / 8;
            pixelArray = new byte[stride * pHeight];
            bs.CopyPixels(pixelArray, stride, 0);

            Grey();
            return ProccessedImage;
        }

        public byte[] GetGreyImage()
        {
            // Greys whatever pixelArray holds, in place, and returns that same array.
            Grey();
            return pixelArray;
        }

        public void SetPixelArray(BitmapSource bs)
        {
            // Sets the shared layout fields from bs and replaces only pixelArray; flameArray keeps
            // its old contents.
            pWidth = bs.PixelWidth;
            pHeight = bs.PixelHeight;
            stride = (bs.PixelWidth * bs.Format.BitsPerPixel + 7) / 8;
            bpp = (bs.Format.BitsPerPixel + 7) / 8;
            pixelArray = new byte[stride * pHeight];
            bs.CopyPixels(pixelArray, stride, 0);
        }

        public void SetFlameArray(BitmapSource bs)
        {
            // Also overwrites the shared layout fields, so loading a differently sized image here
            // changes how pixelArray is indexed.
            pWidth = bs.PixelWidth;
            pHeight = bs.PixelHeight;
            stride = (bs.PixelWidth * bs.Format.BitsPerPixel + 7) / 8;
            bpp = (bs.Format.BitsPerPixel + 7) / 8;
            flameArray = new byte[stride * pHeight];
            bs.CopyPixels(flameArray, stride, 0);
        }

        public void SetPixelToFlame()
        {
            // Takes a fresh copy of pixelArray, so later filters on pixelArray leave this copy
            // unchanged.
            flameArray = new byte[stride * pHeight];
            pixelArray.CopyTo(flameArray, 0);
        }
   }

}

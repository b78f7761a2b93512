/*
 * Fills a combo box with small previews of floor hatching styles, each wrapped in a 16-high
 * Viewbox tagged with its style. Line styles are drawn as thin black strokes on a clipped 40 by 16
 * canvas, and the four named styles show a text label instead.
 */
using IxbeZo.Views.Info;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxbeZo.Utils
{
    /// <summary>
    /// 描画の見本を作る機能を提供するクラス
    /// </summary>
    public class DrawUtils
    {
        /// <summary>
        /// 床スタイル(ハッチング)の見本を一覧にする。各項目はTagにHatchingStyleTypeを持つViewbox
        /// </summary>
        /// <param name="comboBox">一覧を入れるコンボボックス</param>
        /// <param name="pitch">見本の線の間隔</param>
        /// <param name="withTatami">なし・畳の項目も入れるか</param>
        public static void CreateHatchingStyle(ComboBox comboBox, double pitch, bool withTatami)
        {
            comboBox.Items.Clear();
            foreach (HatchingStyleType type in Enum.GetValues(typeof(HatchingStyleType)))
            {
                // Relies on enum order: when withTatami is false, every value at or after None is
                // skipped, None included.
                if (!withTatami && type >= HatchingStyleType.None)
                    continue;
                comboBox.Items.Add(new Viewbox { Tag = type, Height = 16, Child = CreateSample(type, pitch) });
            }
        }

        //1件の見本(線の型は線、ほかは名前)
        private static UIElement CreateSample(HatchingStyleType type, double pitch)
        {
            const double w = 40, h = 16;
            switch (type)
            {
                case HatchingStyleType.None:
                    return new TextBlock { Text = "なし" };
                case HatchingStyleType.Tatami:
                    return new TextBlock { Text = "畳" };
                case HatchingStyleType.RyukyuTatami:
                    return new TextBlock { Text = "琉球畳" };
                case HatchingStyleType.MigiTomoe:
                    return new TextBlock { Text = "右巴" };
            }
            // ClipToBounds trims the diagonals, which start left of the canvas and can end past
            // its right edge.
            var canvas = new Canvas { Width = w, Height = h, ClipToBounds = true, Background = Brushes.White };
            bool hor = type == HatchingStyleType.Horizontal || type == HatchingStyleType.Cross;
            bool ver = type == HatchingStyleType.Vertical || type == HatchingStyleType.Cross;
            bool fd = type == HatchingStyleType.FDiagonal || type == HatchingStyleType.Diagcross;
            bool bd = type == HatchingStyleType.BDiagonal || type == HatchingStyleType.Diagcross;
            // pitch must be positive or d never grows. With pitch 8, d runs from 0 to 56:
            // horizontals fall at y 0, 8 and 16, verticals at x 0 through 40, and the diagonals
            // continue to x 56 so that the right edge is covered.
            for (double d = 0; d <= w + h; d += pitch)
            {
                if (hor && d <= h) canvas.Children.Add(SampleLine(0, d, w, d));
                if (ver && d <= w) canvas.Children.Add(SampleLine(d, 0, d, h));
                // Each diagonal spans one canvas height over an equal width, so it sits at 45
                // degrees: fd falls from left to right on screen and bd rises.
                if (fd) canvas.Children.Add(SampleLine(d - h, 0, d, h));
                if (bd) canvas.Children.Add(SampleLine(d - h, h, d, 0));
            }
            return canvas;
        }

        private static Line SampleLine(double x1, double y1, double x2, double y2)
        {
            return new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = Brushes.Black, StrokeThickness = 0.5 };
        }
    }
}

/*
 * Builds WPF geometries for door and window plan symbols chosen by id. getGeometry maps the points
 * through tf and sets up a local frame: x runs along the wall from 0 to its length, and y crosses
 * it toward the side picked by the direction code. It draws the symbol in that frame with the
 * line, rect, poly and door helpers, then attaches a matrix that maps the frame onto the wall.
 * Corner windows skip the frame and are drawn in transformed coordinates by getCornerGeometry.
 * cornerDir gives the side code for a corner window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using IxbeZo.ViewModels;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 建具の平面記号を作る.
    /// 建具idの並び：1～12 引き違い、13～19 出窓、21 コーナー出窓、22～28 開き戸、31～38 開口、
    /// 39～ 片引き戸、47～ 折れ戸、63 シャッター、64 FIX窓、65 上げ下げ窓、66 ジャロジー窓
    /// </summary>
    public static class Tategu
    {
        /// <summary>
        /// コーナー出窓の建具id
        /// </summary>
        public const int CORNER_WINDOW = 21;

        /// <summary>
        /// ３点（始点、角、終点）で入力する角窓かどうか
        /// </summary>
        public static bool isCornerWindow(int id)
        {
            return id == CORNER_WINDOW;
        }

        /// <summary>
        /// 建具パネルで選ばれている建具id
        /// </summary>
        public static int getSeq(TateguUserControlViewModel vm)
        {
            return vm.SelectedTateguList.Seq;
        }

        /// <summary>
        /// 角窓の出す向きを求める.
        /// 角の内側を指示したら内側、それ以外は外側。値はCadCom.getDirectionと同じく
        /// 最初の辺(pts[0]→pts[1])に対する向きで、0が左手側(法線＋側)、3がその反対側
        /// </summary>
        public static int cornerDir(Point[] pts, Point po)
        {
            // A cross product with the first edge is positive when the point lies on that edge's
            // normal-plus side, and the sign of turn tells which way the second edge bends.
            // Example: pts (0,0), (10,0), (10,10) give turn = 100; po (5,5) gives sa = 50 and sb =
            // 50, so it is inside and the result is 0; po (5,-5) gives sa = -50 and the result is
            // 3.
            Vector a = pts[1] - pts[0];
            Vector b = pts[2] - pts[1];
            double sa = Vector.CrossProduct(a, po - pts[0]);
            double turn = Vector.CrossProduct(a, b);
            //まだ角が決まっていないときは最初の辺のどちら側か
            if (CadCom.almostZero(turn))
            {
                // A point lying exactly on the first edge counts as the plus side.
                return sa >= 0 ? 0 : 3;
            }
            double sb = Vector.CrossProduct(b, po - pts[1]);
            // inside means po is on the bend side of both edges. When turn < 0 the interior lies
            // on the minus side, so the result flips: 3 for inside and 0 for outside.
            bool inside = sa * turn > 0 && sb * turn > 0;
            return (inside == (turn > 0)) ? 0 : 3;
        }

        /// <summary>
        /// 建具の平面記号を作る.
        /// ptsは図面座標でtfで変換してから作る。wは壁厚の半分(変換後の単位)。
        /// dcはCadCom.getDirectionの方向コードで、1,2は始点側、2,3は右手側(法線－側)を指示したもの。
        /// 開き戸の吊元と出窓、雨戸、格子は指示した側に付く
        /// </summary>
        public static Geometry getGeometry(double w, Point[] pts, int dc, int id, Transform tf, bool amado, bool kousi, bool center)
        {
            // Corner windows use all three points; every other id uses only pts[0] and pts[1].
            Point p0 = tf.Transform(pts[0]);
            Point p1 = tf.Transform(pts[1]);
            if (isCornerWindow(id))
            {
                return getCornerGeometry(w, p0, p1, tf.Transform(pts[2]), dc);
            }

            PathGeometry pg = new PathGeometry();
            Vector u = p1 - p0;
            double len = u.Length;
            // A zero-length span returns an empty geometry, which also keeps the division below
            // from dividing by zero.
            if (CadCom.almostZero(len))
            {
                return pg;
            }
            u /= len;
            // n is u turned a quarter turn: the normal-plus side, which cornerDir calls 0.
            Vector n = new Vector(-u.Y, u.X);
            // dc 1 and 2 start the frame at p1 and run x back toward p0; dc 2 and 3 point y to the
            // minus side. So the x = len end, where a swing door's hinge goes, lands on p1 for dc
            // 0 and 3 and on p0 for dc 1 and 2.
            bool flipX = dc == 1 || dc == 2;
            bool flipY = dc == 2 || dc == 3;
            Point org = flipX ? p1 : p0;
            if (flipX) u = -u;
            if (flipY) n = -n;

            //建具の座標系：x は 0～len で壁に沿う、y は壁芯から指示した側へ
            double l = len;
            if (id >= 1 && id <= 12)
            {
                //引き違い
                int num = id <= 8 ? (id - 1) % 4 + 1 : Math.Max(1, id - 9);
                // Panel count: ids 1–8 cycle from 1 to 4, e.g. id 6 gives (5 % 4) + 1 = 2; ids
                // 9–12 give id − 9 with a floor of 1, so 9 and 10 give 1 and 12 gives 3.
                for (int i = 0; i < num; i++)
                {
                    double t = (i % 2 == 0) ? w / 3 : -w / 3;
                    // Panels alternate between rails at +w/3 and −w/3 and are w/4 thick. Each
                    // reaches l/(num·20) past its share so neighbours overlap, clamped to 0..l.
                    // With num = 2 and l = 100 the panels run 0 to 52.5 and 47.5 to 100.
                    rect(pg, Math.Max(0, i * l / num - l / (num * 20)), t - w / 8, Math.Min(l, (i + 1) * l / num + l / (num * 20)), t + w / 8);
                }
            }
            else if (id >= 13 && id <= 19)
            {
                //出窓（13～16 出幅大、17～19 出幅小）
                double d = (id <= 16 ? 7.5 : 5) * w;
                // 13–16 use the 7.5w projection and 17–19 the 5w one. The index picks the shape,
                // so 16 is the only bow and 19 is a trapezoid.
                switch (id <= 16 ? id - 13 : id - 17)
                {
                    case 0: //三角
                        // Each shape runs from the wall face at y = w out to w + d and stays open
                        // against the wall.
                        poly(pg, false, new Point(0, w), new Point(l / 2, w + d), new Point(l, w));
                        break;
                    case 1: //箱
                        poly(pg, false, new Point(0, w), new Point(0, w + d), new Point(l, w + d), new Point(l, w));
                        break;
                    case 2: //台形
                        // The slanted sides are inset by at most a quarter of the span.
                        double s = Math.Min(d, l / 4);
                        poly(pg, false, new Point(0, w), new Point(s, w + d), new Point(l - s, w + d), new Point(l, w));
                        break;
                    default: //ボウ
                        double h = Math.Min(d, l / 2);
                        // Radius of the circle through both ends whose arc rises h at mid-span. l
                        // = 80 and h = 20 give r = (1600 + 400) / 40 = 50; h is capped at l/2,
                        // which gives a half circle.
                        double r = (l * l / 4 + h * h) / (2 * h);
                        PathFigure f = new PathFigure() { StartPoint = new Point(0, w), IsFilled = false };
                        f.Segments.Add(new ArcSegment(new Point(l, w), new Size(r, r), 0, false, SweepDirection.Counterclockwise, true));
                        pg.Figures.Add(f);
                        break;
                }
                // A wall-centre line under every bay shape.
                line(pg, 0, 0, l, 0);
            }
            else if (id >= 22 && id <= 30)
            {
                //開き戸（吊元は x = len 側）
                switch (id)
                {
                    // Ids 22 and 27–30 fall to the default single leaf. In the double doors the
                    // leaf widths add up to l, so the leaves meet: 23 at l/3 and 24 at l/2.
                    case 23: //親子
                        door(pg, w, l, l * 2 / 3, -1);
                        door(pg, w, 0, l / 3, 1);
                        break;
                    case 24: //両開き
                        door(pg, w, l, l / 2, -1);
                        door(pg, w, 0, l / 2, 1);
                        break;
                    case 25: //片開き＋フィックス
                        rect(pg, 0, -w / 8, l / 3, w / 8);
                        door(pg, w, l, l * 2 / 3, -1);
                        break;
                    case 26: //親子袖つき
                        // Both leaves meet at 7l/15: l − (4l/5)·2/3 from the hinge end, and l/5 +
                        // (4l/5)/3 from the side panel.
                        double sode = l / 5;
                        rect(pg, 0, -w / 8, sode, w / 8);
                        door(pg, w, l, (l - sode) * 2 / 3, -1);
                        door(pg, w, sode, (l - sode) / 3, 1);
                        break;
                    default: //片開き
                        door(pg, w, l, l, -1);
                        break;
                }
            }
            else if (id >= 31 && id <= 38)
            {
                //開口：両端の壁の見切り
                line(pg, 0, -w, 0, w);
                line(pg, l, -w, l, w);
                // Other ids in this range draw only the two jamb lines, which span the whole wall
                // thickness from −w to w.
                if (id == 33 || id == 37)
                {
                    //上框
                    line(pg, 0, 0, l, 0);
                }
                else if (id == 34 || id == 38)
                {
                    //下がり壁
                    line(pg, 0, -w, l, -w);
                    line(pg, 0, w, l, w);
                }
            }
            else if (id >= 39 && id <= 46)
            {
                //片引き戸：１枚ずつ別のレールに重ねる
                int num = id - 38;
                for (int i = 0; i < num; i++)
                {
                    // num = id − 38 gives 1 to 8 panels on rails spread evenly inside the wall.
                    // Each panel is w/(4·num) thick and they do not overlap; num = 2 puts the
                    // rails at −w/4 and w/4.
                    double t = -w / 2 + (i + 0.5) * w / num;
                    rect(pg, i * l / num, t - w / (8 * num), (i + 1) * l / num, t + w / (8 * num));
                }
            }
            else if (id >= 47 && id <= 54)
            {
                //折れ戸：指示した側に折れる
                int num = id - 46;
                Point[] zig = new Point[num + 1];
                for (int i = 0; i <= num; i++)
                {
                    // Odd vertices stand out from the face by l/(2·num): num = 2 and l = 100 give
                    // (0,w), (50,w+25), (100,w).
                    zig[i] = new Point(i * l / num, w + ((i % 2 == 1) ? l / (2 * num) : 0));
                }
                poly(pg, false, zig);
            }
            else if (id == 63)
            {
                //シャッター
                line(pg, 0, 0, l, 0);
                // The outer line at 1.5w is the same line the lattice draws.
                line(pg, 0, w * 1.5, l, w * 1.5);
            }
            else if (id == 65)
            {
                //上げ下げ窓
                line(pg, 0, -w / 4, l, -w / 4);
                line(pg, 0, w / 4, l, w / 4);
            }
            else if (id == 66)
            {
                //ジャロジー窓
                for (int i = 0; i < 6; i++)
                {
                    // Six diagonal strokes, each spanning a sixth of the width from −w/3 to w/3.
                    line(pg, i * l / 6, -w / 3, (i + 1) * l / 6, w / 3);
                }
            }
            else
            {
                //FIX窓
                rect(pg, 0, -w / 8, l, w / 8);
            }

            // These extras are added for any id and always on the chosen side; the box runs from
            // the wall face at w out to 1.5w.
            if (amado)
            {
                //雨戸
                rect(pg, 0, w, l, w * 1.5);
            }
            if (kousi)
            {
                //格子
                line(pg, 0, w * 1.5, l, w * 1.5);
                // Nine uprights, i = 0 to 8, split the span into eight bays between the face and
                // the 1.5w line.
                for (int i = 0; i <= 8; i++)
                {
                    line(pg, i * l / 8, w, i * l / 8, w * 1.5);
                }
            }
            if (center)
            {
                //中心線
                line(pg, 0, 0, l, 0);
            }

            // The matrix maps local (x, y) to org + x·u + y·n. u and n are unit vectors, so
            // lengths drawn in the frame keep their size.
            pg.Transform = new MatrixTransform(new Matrix(u.X, u.Y, n.X, n.Y, org.X, org.Y));
            return pg;
        }

        /// <summary>
        /// コーナー出窓：２辺の外に出した枠と、壁面のガラス線
        /// </summary>
        private static Geometry getCornerGeometry(double w, Point p0, Point p1, Point p2, int dc)
        {
            PathGeometry pg = new PathGeometry();
            Vector a = p1 - p0;
            Vector b = p2 - p1;
            // A zero-length edge gives an empty geometry before Normalize can divide by zero.
            if (CadCom.almostZero(a.Length) || CadCom.almostZero(b.Length))
            {
                return pg;
            }
            a.Normalize();
            b.Normalize();
            // The same side rule as flipY in getGeometry: dc 2 and 3 put the window on the
            // normal-minus side.
            double side = (dc == 2 || dc == 3) ? -1 : 1;
            Vector na = new Vector(-a.Y, a.X) * side;
            Vector nb = new Vector(-b.Y, b.X) * side;
            // Projection fixed at 7.5w, the larger bay depth.
            double d = 7.5 * w;

            Point ca = p1 + na * (w + d);
            Point cb = p1 + nb * (w + d);
            Point cp = ca;
            // cp is where the two outer offset edges meet; if crossPoint reports no crossing, the
            // corner offset along the first edge is used.
            if (!CadCom.crossPoint(p0 + na * (w + d), ca, cb, p2 + nb * (w + d), ref cp))
            {
                cp = ca;
            }
            // The frame runs from the first wall face outward, round cp and back to the second
            // wall face; the second figure is the glass line along p0, p1, p2.
            poly(pg, false, p0 + na * w, p0 + na * (w + d), cp, p2 + nb * (w + d), p2 + nb * w);
            poly(pg, false, p0, p1, p2);
            return pg;
        }

        /// <summary>
        /// 開き戸１枚：吊元 hx、戸の幅 r、閉じた戸先は hx + dir * r
        /// </summary>
        private static void door(PathGeometry pg, double w, double hx, double r, int dir)
        {
            // The open leaf stands perpendicular to the wall at the hinge. The arc has radius r
            // and runs from the closed tip to the open tip, with dir choosing its sweep direction.
            line(pg, hx, w, hx, w + r);
            PathFigure f = new PathFigure() { StartPoint = new Point(hx + dir * r, w), IsFilled = false };
            f.Segments.Add(new ArcSegment(new Point(hx, w + r), new Size(r, r), 0, false,
                dir < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
            pg.Figures.Add(f);
        }

        private static void line(PathGeometry pg, double x1, double y1, double x2, double y2)
        {
            poly(pg, false, new Point(x1, y1), new Point(x2, y2));
        }

        private static void rect(PathGeometry pg, double x1, double y1, double x2, double y2)
        {
            poly(pg, true, new Point(x1, y1), new Point(x2, y1), new Point(x2, y2), new Point(x1, y2));
        }

        private static void poly(PathGeometry pg, bool closed, params Point[] pts)
        {
            // Closed figures are filled and open ones are not; pts must hold at least one point.
            PathFigure f = new PathFigure() { StartPoint = pts[0], IsClosed = closed, IsFilled = closed };
            for (int i = 1; i < pts.Length; i++)
            {
                f.Segments.Add(new LineSegment(pts[i], true));
            }
            pg.Figures.Add(f);
        }
    }
}

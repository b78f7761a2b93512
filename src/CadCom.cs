/*
 * Static 2D geometry helpers for a CAD editor, built on the WPF Point, Vector and Matrix types.
 * They cover line equations of the form ax + by + c = 0, point–line and point–circle distances,
 * and intersections between lines, segments, circles and arcs. They also cover polygon offset and
 * area, angle splitting, box transforms and fillet construction. An arc is always passed as start
 * point, end point and a signed height h; getArcParams turns that into a centre and radius, and
 * most arc routines call it first. The sign of −(ax+by+c)·h then tells whether a point lies on the
 * arc's side of the chord. The class holds no state, and near-zero tests compare against
 * zero_error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

/// <summary>
///  Cadデータの作成、編集などを行うプログラム
///  ＣＡＤ形状用メソッド集
/// </summary>

/// <summary>
/// ＣＡＤのメソッド集
/// </summary>
public class CadCom
{
    // wpf環境では角度指定が度でなくラジアンなので角度指定には全てRadianを使用すること

    /// <summary>
    /// ゼロ誤差
    /// </summary>
    public const double zero_error = 0.0001;

    /// <summary>
    /// 表示時の座標値の桁数
    /// </summary>
    public const int round_column = 3;

    /// <summary>
    /// 物件案内図で、一番大きい文字の高さ（本当なら文字毎）
    /// </summary>
    public const int SUNPOU_FONT_SIZE = 330;

    /// <summary>
    /// とても便利なCADメソッド集。中身は空。すべてstaticメソッドです。
    /// </summary>
    private CadCom() { }

    /// <summary>
    /// Callback that maps a point to another point; filletPosition applies it to each candidate
    /// tangent point and measures how far the point moved.
    /// </summary>
    public delegate Point position(Point pos);

    #region 距離・面積計算に使用するメソッドたち
    /// <summary>
    /// AとBを通る線に対して直角方向にAとBからfa離れた点a2,b2を求め線分a2-b2と直線Cとの交点を返す
    /// </summary>
    /// <remarks>
    /// こんな図を想像しちゃってください。
    /// |
    /// |        ofａ
    /// a ― a2 ｘ― cp ―― b2 ―― b
    /// |
    /// ofｂ
    /// |
    /// 
    /// </remarks>
    public static Point offsetPoint(Point bp, Point cp, Point ap, double ofa, double ofb)
    {
        // va runs from cp to ap and vb from cp to bp. The result is cp + s·u + ofa·n, where u is
        // the unit vector of va and n = (u.Y, −u.X). s is solved so that the point also lies at
        // ofb from the cp–bp line, which gives the corner of the two offset lines.
        Point va = new Point(), vb = new Point();
        vb.X = bp.X - cp.X;
        vb.Y = bp.Y - cp.Y;
        va.X = ap.X - cp.X;
        va.Y = ap.Y - cp.Y;
        double a = Math.Sqrt(va.X * va.X + va.Y * va.Y),
            b = Math.Sqrt(vb.X * vb.X + vb.Y * vb.Y),
            c;
        double A, B;
        c = a * b;
        // c is the product of both leg lengths, so this branch needs both legs to be
        // non-degenerate; A becomes the cosine and B the negated sine of the angle between the
        // legs.
        if (c > 0)
        {
            A = (va.X * vb.X + va.Y * vb.Y) / c;
            B = -(va.X * vb.Y - va.Y * vb.X) / c;
            // When the legs are collinear there is no single corner, so the along-leg distance is
            // taken as ±ofb, with the sign following B.
            if (Math.Abs(B) < zero_error)
            {
                c = B < 0 ? -ofb : ofb;
                B = ofa;
            }
            else
            {
                // General case: the distance along the cp–ap leg at which the offset point is also
                // ofb away from the cp–bp leg.
                c = (A * ofa + ofb) / B;
                B = ofa;
            }
            Point p = new Point();
            // The result is cast through float, so the coordinates come back rounded to single
            // precision.
            p.X = (float)((c * va.X + B * va.Y) / a + cp.X);
            p.Y = (float)((c * va.Y - B * va.X) / a + cp.Y);
            return p;
        }
        // Only one leg has length: the point is offset ofa perpendicular to the cp–ap leg, with no
        // shift along it.
        if (a > 0)
        {
            c = 0;
            B = ofa;
            Point p = new Point();
            p.X = (float)((c * va.X + B * va.Y) / a + cp.X);
            p.Y = (float)((c * va.Y - B * va.X) / a + cp.Y);
            return p;
        }
        else if (b > 0)
        {
            // Only the cp–bp leg has length; the offset is −ofb measured with the same
            // perpendicular convention on vb.
            c = 0;
            B = -ofb;
            Point p = new Point();
            p.X = (float)((c * vb.X + B * vb.Y) / b + cp.X);
            p.Y = (float)((c * vb.Y - B * vb.X) / b + cp.Y);
            return p;
        }
        // Both legs have zero length, so the default point (0,0) is returned.
        return new Point();
    }

    /// <summary>
    /// ポリゴンのオフセット計算
    /// グローバル座標で渡してローカルで返す
    /// 開始終了は始点（終点）であること
    /// ただし、yyは左方向が正
    /// </summary>
    public static Point[] offsetPolygon(Point[] spo, double yy)
    {
        // The output has the same length as the input, one offset vertex per input vertex; arrays
        // of zero or one point are returned as the same array.
        Point[] destins = new Point[spo.Length];
        if (spo.Length <= 1)
            return spo;
        int index = spo.Length;

        // The polygon is treated as closed: the vertex after the last one is spo[0], and the first
        // vertex's incoming edge comes from the last vertex.
        Point op = spo[0];
        Point lp = spo[index - 1];
        Point oh = new Point();

        // oh always points from the current vertex back to the previous one, and a holds its
        // length.
        oh.X = lp.X - spo[0].X;
        oh.Y = lp.Y - spo[0].Y;

        double a = Math.Sqrt(oh.X * oh.X + oh.Y * oh.Y);
        int pre = index - 1;
        Point rece;
        // Each vertex is moved yy perpendicular to its incoming edge plus hf along it. hf = yy /
        // tan(θ/2), where θ is the angle between the two edges, so the two offset edges meet at
        // the new vertex.
        for (int i = 0; i < index; i++)
        {
            if (i + 1 == index)
            {
                rece = op;
            }
            else
            {
                rece = spo[i + 1];
            }

            Point hz = new Point();

            hz.X = rece.X - spo[i].X;
            hz.Y = rece.Y - spo[i].Y;
            double b = Math.Sqrt(hz.X * hz.X + hz.Y * hz.Y);
            double c = a * b;
            // 前の線分と後の線分のなす角度
            // 0が平行
            double cs;
            // A zero-length neighbour edge makes the angle undefined, so cs = −1 is used, which is
            // the straight-through case.
            if (Math.Abs(c) < zero_error)
                cs = -1;
            else
                cs = (oh.X * hz.X + oh.Y * hz.Y) / c;

            double D = oh.X * hz.Y - oh.Y * hz.X;
            double hf;
            // cs near −1 means the edges continue straight on, and cs near +1 means the outline
            // folds back; both get no along-edge shift. For a square corner, cs = 0 gives
            // sqrt(1/1) = 1, so hf = yy.
            if (Math.Abs(cs) > 0.9999)
            {
                hf = 0;
            }
            else
            {
                // sqrt((1 − cs)/(1 + cs)) is tan(θ/2) from the half-angle identities.
                hf = yy / Math.Sqrt((1 - cs) / (1 + cs));
            }
            // D is the cross product of the two edge vectors; its sign says whether the corner
            // turns one way or the other, which flips the shift along the edge.
            if (D >= 0)
                hf = -hf;
            // With a zero-length incoming edge there is no direction to offset along, so the
            // previous vertex's result is reused.
            if (a < zero_error)
            {
                destins[i] = new Point(destins[pre].X, destins[pre].Y);
            }
            else
            {
                // (ny, −nx) is the perpendicular used for the yy offset, and (nx, ny) points back
                // toward the previous vertex for the hf shift.
                double nx = oh.X / a;
                double ny = oh.Y / a;
                destins[i] = new Point(hf * nx + yy * ny + spo[i].X, hf * ny - yy * nx + spo[i].Y);
            }

            // The outgoing edge of this vertex becomes the reversed incoming edge of the next one,
            // which keeps oh pointing back toward the previous vertex.
            a = b;
            oh.X = -hz.X;
            oh.Y = -hz.Y;
            pre = i;

        }

        // The points are offset positions in the same coordinates as spo.
        return destins;
    }

    /// <summary>
    /// 点Ｃと直線ベクトルAＢから点Ｃを通りかつ、２直線ベクトルＡＢが直交するベクトルの端点
    /// 線形代数の計算方法によります
    /// http://risalc.info/src/triangle-to-line.html
    /// </summary>
    /// <param name="a">直線のｘ方向ベクトルの値</param>
    /// <param name="b">直線のｙ方向ベクトルの値</param>
    /// <param name="c">原点から直線への距離</param>
    /// <param name="x">計算元かつ答えとなる点のｘ値（参照渡し）</param>
    /// <param name="y">計算元かつ答えとなる点のｙ値（参照渡し）</param>
    /// <returns>計算の成否</returns>
    public static bool getOnLinePoint(double a, double b, double c, ref double x, ref double y)
    {
        // Foot of the perpendicular from (x, y) onto the line ax + by + c = 0, found as (x, y) −
        // (a, b)·(ax + by + c)/(a² + b²). Example: for a = 0, b = 1, c = 0 (the X axis) and the
        // point (3, 5), the result is (3, 0).
        double a2 = a * a;
        double b2 = b * b;
        double ab = a * b;
        double den = a2 + b2; // 行列式
        // a² + b² is zero only when the line has no direction; then the method returns false and
        // leaves x and y unchanged.
        bool retBool = Math.Abs(den) > zero_error;
        if (retBool)
        {
            double ansX = (b2 * x - ab * y - a * c) / den;
            double ansY = (a2 * y - ab * x - b * c) / den;
            x = ansX; y = ansY;
        }
        return retBool;
    }

    /// <summary>
    /// 点Ｃと直線ベクトルAＢから点Ｃを通りかつ、２直線ベクトルＡＢが直交するベクトルの端点
    /// 線形代数の計算方法によります
    /// http://risalc.info/src/triangle-to-line.html
    /// </summary>
    /// <param name="sp">直線の一点</param>
    /// <param name="ep">直線の他の一点</param>
    /// <param name="x">計算元かつ答えとなる点のｘ値（参照渡し）</param>
    /// <param name="y">計算元かつ答えとなる点のｙ値（参照渡し）</param>
    /// <returns>計算の成否</returns>
    public static bool getOnLinePoint(Point sp, Point ep, ref double x, ref double y)
    {
        double a, b, c;
        // Converts the two points to line coefficients and delegates to the coefficient overload.
        CadCom.getLineParams(sp, ep, out a, out b, out c);
        return getOnLinePoint(a, b, c, ref x, ref y);
    }

    /// <summary>
    /// 点Ｃと直線ベクトルAＢから点Ｃを通りかつ、２直線ベクトルＡＢが直交するベクトルの端点
    /// 線形代数と単位ベクトルを使用した計算です
    /// </summary>
    public static bool getNearPosOnLine(Point sp, Point ep, Point rp, ref Point? op)
    {
        // Projects rp onto the sp→ep line with a unit direction vector. rad holds the signed
        // length of the projection from sp, not an angle.
        Vector ov = new Vector(ep.X - sp.X, ep.Y - sp.Y);
        Vector rv = new Vector(rp.X - sp.X, rp.Y - sp.Y);
        ov.Normalize();
        double rad = Vector.Multiply(ov, rv);
        // A foot within zero_error of sp is reported as false with op set to null.
        if (Math.Abs(rad) < zero_error)
        {
            op = null;
            return false;
        }
        Point hp = new Point();
        hp.X = sp.X + ov.X * rad;
        hp.Y = sp.Y + ov.Y * rad;

        op = hp;
        return true;
    }

    /// <summary>
    /// 直線の２点から直線の式の係数を求める
    /// ax + by + c = 0
    /// 実数の２解を返す
    /// </summary>
    public static void getLineParams(Point sp, Point ep, out double a, out double b, out double c)
    {
        // The coefficients are not normalised: |ax + by + c| / sqrt(a² + b²) is the distance. ax +
        // by + c equals −((ep − sp) × (p − sp)), so its sign tells which side of sp→ep a point
        // lies on. Example: sp(0,0), ep(2,0) gives a = 0, b = −2, c = 0, and the point (1,1)
        // evaluates to −2.
        a = ep.Y - sp.Y;
        b = sp.X - ep.X;
        c = ep.X * sp.Y - sp.X * ep.Y;
    }

    /// <summary>
    /// 直線の２点から直線の式の係数を求める
    /// ax + by + c = 0
    /// 実数の２解を返す
    /// </summary>
    public static void getLineParams(double sx, double sy, double ex, double ey, ref double a, ref double b, ref double c)
    {
        a = ey - sy;
        b = sx - ex;
        c = ex * sy - sx * ey;
    }

    /// <summary>
    /// ２点から線の方向を知る
    /// </summary>
    public static void getHoukouyogen(double sx, double sy, double ex, double ey, out double u, out double v, out double l)
    {
        // Returns the unit direction (u, v) of the segment and its length l.
        Vector l1 = new Vector(ex - sx, ey - sy);
        l = l1.Length;
        l1.Normalize();
        u = l1.X;
        v = l1.Y;
    }
    /// <summary>
    /// ２点から線の方向を知る
    /// </summary>
    public static void getHoukouyogen(Point sp, Point ep, out double u, out double v, out double l)
    {
        Vector l1 = new Vector(ep.X - sp.X, ep.Y - sp.Y);
        l = l1.Length;
        l1.Normalize();
        u = l1.X;
        v = l1.Y;
    }

    /// <summary>
    /// 弦高法（弓形法）
    /// 中心点を求める
    /// Ｈ is 弧高
    /// (sx,sy) - (ex,ey) is 開始終了点
    /// 戻り値center is 中心座標
    /// r is 半径
    /// </summary>
    public static bool getArcParams(Point sp, Point ep, double h, out Point cp, out double r)
    {
        // Wraps the scalar overload and packs the centre into a Point; on failure the centre is
        // (0,0) and r is 0.
        double cx, cy;
        bool ret = getArcParams(sp.X, sp.Y, ep.X, ep.Y, h, out cx, out cy, out r);
        cp = new Point();
        cp.X = cx;
        cp.Y = cy;
        return ret;
    }

    /// <summary>
    /// 弦高法（弓形法）
    /// 中心点を求める
    /// Ｈ is 弧高
    /// (sx,sy) - (ex,ey) is 開始終了点
    /// 戻り値center is 中心座標
    /// r is 半径
    /// </summary>
    public static bool getArcParams(Point sp, Point ep, double h, out double r)
    {
        // Same computation as the full overload; the centre is computed and discarded.
        double cx = 0;
        double cy = 0;
        return getArcParams(sp.X, sp.Y, ep.X, ep.Y, h, out cx, out cy, out r);
    }

    /// <summary>
    /// 弦高法（弓形法）
    /// 中心点を求める
    /// Ｈ is 弧高
    /// (sx,sy) - (ex,ey) is 開始終了点
    /// 戻り値center is 中心座標
    /// r is 半径
    /// </summary>
    public static bool getArcParams(double sx, double sy, double ex, double ey, double h, out double cx, out double cy, out double r)
    {
        // Converts chord endpoints and a signed height (sagitta) into a circle. The radius comes
        // from r = ((chord/2)² + h²) / (2|h|). The centre lies on the chord's perpendicular
        // bisector, on the side given by the sign of h.
        double ux, uy, dx, dy, ss;
        dx = ex - sx;
        dy = ey - sy;
        ss = Math.Sqrt(dx * dx + dy * dy);
        // A zero-length chord or a zero height describes a straight segment, so no circle exists
        // and the method returns false.
        if (ss < zero_error || Math.Abs(h) < zero_error)
        {
            cx = 0;
            cy = 0;
            r = 0;
            return false;
        }
        // (ux, uy) is the chord direction turned by +90°; a positive h puts the arc's bulge on
        // this side.
        ux = -dy / ss;
        uy = dx / ss;
        // Example: sp(0,0), ep(2,0), h = 0.5 gives ss = 2 and r = (1 + 0.25)/1 = 1.25.
        r = (Math.Pow(ss / 2.0, 2) + Math.Pow(h, 2)) / (2 * Math.Abs(h));
        cx = (sx + ex) / 2;
        cy = (sy + ey) / 2;
        // The centre offset from the chord midpoint is h − r for h ≥ 0 and r + h for h < 0. In the
        // example the centre is (1,0) + (0.5 − 1.25)·(0,1) = (1, −0.75), which is 1.25 from the
        // top of the arc at (1, 0.5).
        if (h < 0)
        {
            ss = r + h;
        }
        else
        {
            ss = h - r;
        }
        cx += ss * ux;
        cy += ss * uy;

        return true;
    }

    /// <summary>
    /// 弦高法（弓形法）
    /// 円半径のみを求める
    /// Ｈ is 弧高
    /// (sx,sy) - (ex,ey) is 開始終了点
    /// r is 半径
    /// </summary>
    public static bool getArcParams(double sx, double sy, double ex, double ey, double h, out double r)
    {
        // Same validity rule and radius formula as the centre-returning overload, without the
        // centre.
        double dx, dy, ss;
        dx = ex - sx;
        dy = ey - sy;
        ss = Math.Sqrt(dx * dx + dy * dy);
        if (ss < zero_error || Math.Abs(h) < zero_error)
        {
            r = 0;
            return false;
        }

        r = (Math.Pow(ss / 2.0, 2) + Math.Pow(h, 2)) / (2 * Math.Abs(h));

        return true;
    }

    /// <summary>
    /// 弦高法のbulgeを求める
    /// </summary>
    public static double bulgeOfArc(Point[] p)
    {
        // 間を通る直線の係数を求める
        double a, b, c;
        // Returns the signed distance of p[2] from the line p[0]–p[1], which is the h value used
        // by getArcParams. It needs at least three points. Example: p0(0,0), p1(2,0), p2(1,1)
        // gives 1.
        CadCom.getLineParams(p[0], p[1], out a, out b, out c);

        // 直線と三番目の点の間の距離を求める（ｘ方向への単位ベクトルとｙ方向への単位ベクトル）
        double sq = Math.Sqrt(a * a + b * b);
        // p[0] and p[1] coincide, so there is no chord and the height is reported as 0.
        if (sq < zero_error)
            return 0;

        // The minus sign makes the result positive on the same side where getArcParams places a
        // positive bulge.
        double ss = -(p[2].X * a + p[2].Y * b + c) / sq;
        return ss;
    }

    /// <summary>
    /// 円弧を満たす半径と中心高を求める
    /// </summary>
    public static bool getArcParams(Point sp, Point ep, Point rp, out double h, out double r)
    {
        h = r = 0;

        double ux, uy, dx, dy, lx, ly, ss, cc;

        // 直線方向（ｘ方向への単位ベクトルとｙ方向への単位ベクトル）、sp-ep直線の長さ
        dx = ep.X - sp.X;
        dy = ep.Y - sp.Y;
        // Fails on a zero-length chord before dividing by ss.
        ss = Math.Sqrt(dx * dx + dy * dy);
        if (ss < zero_error)
            return false;
        ux = -dy / ss;
        uy = dx / ss;

        // 円と３点目の点の位置を返す
        lx = rp.X - sp.X;
        ly = rp.Y - sp.Y;
        cc = Math.Sqrt(lx * lx + ly * ly);
        if (cc < zero_error)
            return false;

        // cs and sn are the cosine and sine of the angle φ between the chord and the direction
        // sp→rp. sn is positive when rp lies on the positive-h side.
        double cs = (lx * uy - ly * ux) / cc;
        double sn = (lx * ux + ly * uy) / cc;
        if (Math.Abs(sn) < zero_error)
        {
            return false;
        }
        else
        {
            // Uses φ as the tangent–chord angle at sp: r = (chord/2)/sin φ, which is signed by sn.
            // h = r(1 − cos φ) keeps that sign. Example: sp(0,0), ep(2,0), rp(1,1) gives φ = 45°,
            // r ≈ 1.414 and h ≈ 0.414.
            r = ss / 2 / sn;
            dx = r * cs;
            h = r - dx;
            r = Math.Abs(r);
            return true;
        }
    }

    /// <summary>
    /// 点ＰＴと円ＣＰとの短い方の距離
    /// </summary>
    public static double distCircle(double cx, double cy, double r, double rx, double ry)
    {
        // The result is negative when the point is inside the circle and positive outside.
        Vector re = new Vector(rx - cx, ry - cy);
        return re.Length - r;
    }

    /// <summary>
    /// 弧と点の距離
    /// </summary>
    public static double? adist(double sx, double sy, double ex, double ey, double h, double rx, double ry)
    {
        double cx, cy, r, a, b, c;
        // Returns null when the arc is degenerate or when the point is not strictly on the bulge
        // side of the chord line; otherwise returns the signed distance to the full circle.
        if (getArcParams(sx, sy, ex, ey, h, out cx, out cy, out r))
        {
            a = b = c = 0;
            getLineParams(sx, sy, ex, ey, ref a, ref b, ref c);
            Vector re = new Vector(rx - cx, ry - cy);
            // −(ax + by + c) has the sign of the cross product (ep − sp) × (p − sp). Multiplying
            // by h makes it positive only on the side the arc bulges toward.
            if (-(a * rx + b * ry + c) * h > 0)
            {
                return re.Length - r;
            }
        }
        return null;
    }

    /// <summary>
    /// 最近点
    /// </summary>
    public static bool getNearPosOnArc(Point sp, Point ep, Point rp, double h, ref Point? op)
    {
        double cx, cy, r, a, b, c;
        if (getArcParams(sp.X, sp.Y, ep.X, ep.Y, h, out cx, out cy, out r))
        {
            a = b = c = 0;
            getLineParams(sp.X, sp.Y, ep.X, ep.Y, ref a, ref b, ref c);
            Vector re = new Vector(rp.X - cx, rp.Y - cy);
            // Same bulge-side test as adist; points on the chord line or beyond it get no result.
            if (-(a * rp.X + b * rp.Y + c) * h > 0)
            {
                // The nearest point on the circle is the centre plus radius r along the direction
                // from the centre to rp.
                re.Normalize();
                op = new Point(cx + re.X * r, cy + re.Y * r);
                return true;
            }
        }
        op = null;
        return false;
    }

    /// <summary>
    /// Euclidean distance between two points.
    /// </summary>
    public static double dist(Point a, Point b)
    {
        double x = a.X - b.X;
        double y = a.Y - b.Y;
        return Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// Squared distance, for comparisons where the square root is not needed.
    /// </summary>
    public static double dist2(Point a, Point b)
    {
        double x = a.X - b.X;
        double y = a.Y - b.Y;
        return x * x + y * y;
    }

    public static void selectSide(Point p1, Point p2, Point rp, ref Point? nearSide, ref Point? farSide)
    {
        // On a tie p1 is reported as the near side.
        if (dist(p1, rp) <= dist(p2, rp))
        {
            nearSide = p1;
            farSide = p2;
        }
        else
        {
            nearSide = p2;
            farSide = p1;
        }
    }

    /// <summary>
    /// 座標の表示桁数の誤差が有るような距離では比較ができないので4点使って厳密なテストを間に入れています
    /// </summary>
    public static double? distInRange(Point p1, Point p2, double range)
    {
        // Cheap per-axis rejection before the square root. Example: p1(0,0), p2(3,4) with range 5
        // passes this test, but the distance 5 is not < 5, so the result is null.
        if (Math.Abs(p2.X - p1.X) > range || Math.Abs(p2.Y - p1.Y) > range)
            return null;
        double hypot = CadCom.dist(p1, p2);
        if (hypot < range)
            return hypot;
        return null;
    }

    /// <summary>
    /// 点と直線の距離。
    /// </summary>
    public static double distLinePoint(Point sp, Point ep, Point pt)
    {
        double a, b, c;
        // Signed distance to the infinite line, using the getLineParams sign convention; there is
        // no check for sp == ep.
        getLineParams(sp, ep, out a, out b, out c);
        return (a * pt.X + b * pt.Y + c) / Math.Sqrt(a * a + b * b);
    }

    /// <summary>
    /// 点と線分の距離。
    /// 線分範囲外は null
    /// </summary>
    public static double? distSegLinePoint(double sx, double sy, double ex, double ey, double x, double y)
    {
        return distSegLinePoint(new Point(sx, sy), new Point(ex, ey), new Point(x, y));
    }

    /// <summary>
    /// 点と線分の距離。
    /// 線分範囲外は null
    /// </summary>
    public static double? distSegLinePoint(Point sp, Point ep, Point pt)
    {
        // rad(pt, sp, ep) is the angle at sp between sp→pt and sp→ep. If either end angle exceeds
        // 90°, the perpendicular foot falls outside the segment.
        if (Math.Abs(rad(pt, sp, ep)) > Math.PI / 2 || Math.Abs(rad(pt, ep, sp)) > Math.PI / 2)
            return null;
        double a, b, c;
        getLineParams(sp, ep, out a, out b, out c);
        return (a * pt.X + b * pt.Y + c) / Math.Sqrt(a * a + b * b);
    }

    /// <summary>
    /// 点と直線の距離。線分の範囲外だったら Double.MaxValue
    /// </summary>
    public static double distLinePoint(double sx, double sy, double ex, double ey, double x, double y)
    {
        bool test = false;
        // The range test works along the axis in which the segment is longer. The point counts as
        // inside when its coordinate lies between the endpoints (differing signs) or equals one of
        // them (sign 0).
        if (Math.Abs(sx - ex) > Math.Abs(sy - ey))
        {
            test = (Math.Sign(sx - x) != Math.Sign(ex - x));
        }
        else
        {
            test = (Math.Sign(sy - y) != Math.Sign(ey - y));
        }
        if (test == true)
        {
            double a, b, c;
            a = b = c = 0;
            getLineParams(sx, sy, ex, ey, ref a, ref b, ref c);
            // Returns the unsigned distance, unlike the Point overloads.
            return Math.Abs(a * x + b * y + c) / Math.Sqrt(a * a + b * b);
        }
        // Double.MaxValue stands for "not within the segment's extent", so callers can use it in
        // minimum searches.
        return Double.MaxValue;
    }

    /// <summary>
    /// 2直線の交点。一方の端点が一致している場合に false になる
    /// </summary>
    public static bool crossPoint(Point p0, Point n0, Point p1, Point n1, ref Point cp)
    {
        try
        {
            // Intersects the infinite lines p0–n0 and p1–n1. den is the cross product of their
            // directions and is near zero when they are parallel. t is the position along p0→n0
            // and is not limited to [0,1].
            double den = (n0.X - p0.X) * (p1.Y - n1.Y) - (n0.Y - p0.Y) * (p1.X - n1.X);
            if (Math.Abs(den) < zero_error)
                return false;
            double t = (p1.Y * (n1.X - p0.X) + n1.Y * (p0.X - p1.X) + p0.Y * (p1.X - n1.X)) / den;
            cp.X = p0.X + t * (n0.X - p0.X);
            cp.Y = p0.Y + t * (n0.Y - p0.Y);
            // A NaN coordinate is treated as no intersection.
            if (Double.IsNaN(cp.X) || Double.IsNaN(cp.Y))
                return false;
        }
        catch (ArithmeticException)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 2直線の交点。一方の線分の端点が一致している場合も true になる
    /// </summary>
    public static bool intersectionPoint(Point p1, Point p2, Point p3, Point p4, ref Point cp)
    {
        // Intersects the segments p1–p2 and p3–p4; parallel and collinear segments return false.
        double den = (p2.X - p1.X) * (p4.Y - p3.Y) - (p2.Y - p1.Y) * (p4.X - p3.X);
        if (almostZero(den))
            return false; // 並行
        // ua and ub are the positions along each segment; the inclusive [0,1] range means touching
        // endpoints count.
        double ua = ((p3.X - p1.X) * (p4.Y - p3.Y) - (p3.Y - p1.Y) * (p4.X - p3.X)) / den;
        double ub = ((p3.X - p1.X) * (p2.Y - p1.Y) - (p3.Y - p1.Y) * (p2.X - p1.X)) / den;
        if (ua < 0 || ua > 1)
            return false;
        if (ub < 0 || ub > 1)
            return false;
        cp.X = p1.X + ua * (p2.X - p1.X);
        cp.Y = p1.Y + ua * (p2.Y - p1.Y);
        if (Double.IsNaN(cp.X) || Double.IsNaN(cp.Y))
            return false;
        return true;
    }

    /// <summary>
    /// 点が線分上にあるか？
    /// </summary>
    public static bool isOnlineSpan(Point p, Point sp, Point ep)
    {
        return isOnlineSpan(p, sp, ep, 1);
    }

    /// <summary>
    /// 点が線分上にあるか？
    /// </summary>
    public static bool isOnlineSpan(Point p, Point sp, Point ep, double range)
    {
        // Two-stage test. First, the point must fall within the segment's extent along its
        // dominant axis, or within range of either endpoint on that axis. Then its perpendicular
        // distance to the line is checked.
        double px = ep.X - sp.X;
        double py = ep.Y - sp.Y;
        bool ret = false;
        // The Y axis is used when the segment is closer to vertical, so steep segments are not
        // judged by a tiny X extent.
        if (Math.Abs(px) < Math.Abs(py))
        {
            ret |= Math.Sign(p.Y - sp.Y) != Math.Sign(p.Y - ep.Y);
            ret |= Math.Abs(p.Y - sp.Y) < range || Math.Abs(p.Y - ep.Y) < range;
        }
        else
        {
            ret |= Math.Sign(p.X - sp.X) != Math.Sign(p.X - ep.X);
            ret |= Math.Abs(p.X - sp.X) < range || Math.Abs(p.X - ep.X) < range;
        }
        if (ret)
        {
            double sy = ep.X * sp.Y - sp.X * ep.Y;
            // Compares the squared perpendicular distance with 2·range. With range 1, points up to
            // about 1.41 from the line pass.
            ret = Math.Pow(py * p.X - px * p.Y + sy, 2) / (px * px + py * py) < 2 * range;
        }
        return ret;
    }

    /// <summary>
    /// 点と直線の位置関係（線分外も含む）
    /// </summary>
    public static bool isOnline(Point p, Point sp, Point ep)
    {
        return isOnline(p, sp, ep, 1);
    }

    /// <summary>
    /// 点と直線の位置関係（線分外も含む）
    /// 点が三角形内部に含まれている場合 点と直線の距離 || 点から端点の距離 * 2 < 条件値
    /// </summary>
    public static bool isOnline(Point p1, Point p2, Point p3, double range)
    {
        // Shoelace area of the triangle p1, p2, p3. 2·area/side is the height onto that side, so
        // the first test is p1's distance to the p2–p3 line.
        double area = Math.Abs((p1.X * p2.Y + p2.X * p3.Y + p3.X * p1.Y - p1.Y * p2.X - p2.Y * p3.X - p3.Y * p1.X) / 2);
        // True if any of the three heights is below range, so a triangle that is thin in any
        // direction counts as collinear.
        if (2 * area / CadCom.dist(p1, p2) < range ||
            2 * area / CadCom.dist(p2, p3) < range ||
            2 * area / CadCom.dist(p3, p1) < range)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 点（ｘ,ｙ）が半径rの円の中心座標（ｃｘ,ｃｙ）から距離ｒのところにあるか？
    /// ふくらみの内側か点と直線の距離
    /// </summary>
    public static bool isOnCircle(Point p, Point cp, double r, double range)
    {
        // Inclusive band of width range on either side of the circle.
        return Math.Abs(r - dist(p, cp)) <= range;
    }

    /// <summary>
    /// 点（ｘ,ｙ）が開始終了とふくらみから求められる円弧の上にあるか？
    /// 20161130_12 直線弧と直線弧の区別を付けていなかった
    /// 20161130_14 端点判定
    /// </summary>
    public static bool isOnArc(Point p, Point asp, Point aep, double h)
    {
        Point cp;
        double r;
        if (!getArcParams(asp, aep, h, out cp, out r))
        {
            return false;
        }

        // 弧と点pの距離で１以上は近くないとみなす
        if (!isOnCircle(p, cp, r, 1))
        {
            return false;
        }

        // Angles are measured with Y negated. For a negative h, start and end are swapped so the
        // arc always runs from sa to ea in one rotational sense.
        double sa, ea;
        if (h < 0)
        {
            sa = Math.Atan2(-(aep.Y - cp.Y), aep.X - cp.X);
            ea = Math.Atan2(-(asp.Y - cp.Y), asp.X - cp.X);
        }
        else
        {
            sa = Math.Atan2(-(asp.Y - cp.Y), asp.X - cp.X);
            ea = Math.Atan2(-(aep.Y - cp.Y), aep.X - cp.X);
        }

        // p is taken relative to the centre in the same Y-negated frame as the angles.
        double px = p.X - cp.X;
        double py = -(p.Y - cp.Y);
        double csas = Math.Cos(sa);
        double snas = Math.Sin(sa);
        double csae = Math.Cos(ea);
        double snae = Math.Sin(ea);
        // The cross product of the start and end rays is sin(ea − sa). When it is positive the
        // sweep is under 180°, and the point must lie between the two rays. Points on a ray count
        // as inside.
        if (csas * snae - csae * snas > 0)			// 回転方向によって場合分け
        {
            if (csas * py - px * snas < 0)
            {
                return false;
            }
            if (csae * py - px * snae > 0)
            {
                return false;
            }
        }
        else
        {
            // For a sweep of 180° or more the arc is the union of the two half-planes, so being on
            // the arc side of either ray is enough.
            if (csas * py - px * snas > 0)
            {
                return true;
            }
            if (csae * py - px * snae < 0)
            {
                return true;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// 点（ｘ,ｙ）が半径rの円の中心座標（ｃｘ,ｃｙ）から距離ｒのところにあるか？
    /// </summary>
    public static bool isOnCircle(Point p, Point cp, double r)
    {
        return isOnCircle(p, cp, r, 1);
    }

    /// <summary>
    /// 線分が範囲外にあるかをチェックして範囲内の場合は範囲を返す　未テスト
    /// </summary>
    public static bool overlapRange(Point sp0, Point ep0, Point sp1, Point ep1, out Point? osp, out Point? oep)
    {
        // Finds the shared stretch of two nearly collinear segments. It tests, with the default
        // tolerance of 1, which endpoints of each segment lie on the other, and returns that
        // stretch's two ends.
        if (isOnlineSpan(sp1, sp0, ep0))
        {
            if (isOnlineSpan(ep1, sp0, ep0)) // - - qp - - - pq - -
            {
                osp = sp1;
                oep = ep1;
                return true;
            }
            if (isOnlineSpan(ep0, sp1, ep1) && isOnline(sp0, sp1, ep1)) // - pq- - - qp - -
            {
                // When ep0 coincides exactly with sp1, the segments only touch, so this case
                // yields no overlap.
                if (ep0.X != sp1.X || ep0.Y != sp1.Y)
                {
                    osp = sp1;
                    oep = ep0;
                    return true;
                }
            }
            if (isOnlineSpan(sp0, sp1, ep1) && isOnline(ep0, sp1, ep1)) // - qp- - - pq- -
            {
                osp = sp1;
                oep = sp0;
                return true;
            }
        }
        else if (isOnlineSpan(ep1, sp0, ep0))
        {
            if (isOnlineSpan(ep0, sp1, ep1) && isOnline(ep0, sp1, ep1))    // pq- - - qp- - -
            {
                // Exact coincidence of ep0 and ep1 is excluded here in the same way.
                if (ep0.X != ep1.X || ep0.Y != ep1.Y)
                {
                    osp = ep0;
                    oep = ep1;
                    return true;
                }
            }
            if (isOnlineSpan(sp0, sp1, ep1) && isOnline(ep0, sp1, ep1)) // - qp- pq- - -
            {
                osp = sp0;
                oep = ep1;
                return true;
            }
        }
        else if (isOnlineSpan(sp0, sp1, ep1) && isOnlineSpan(ep0, sp1, ep1))		// - pq2qp? -
        {
            // Segment 0 lies inside segment 1; the result is ordered so that the endpoint nearer
            // sp1 comes first.
            if (dist(sp0, sp1) < dist(ep0, sp1))
            {
                osp = sp0;
                oep = ep0;
                return true;
            }
            else
            {
                osp = ep0;
                oep = sp0;
                return true;
            }
        }
        // No case matched: both outputs are null and the result is false.
        osp = null;
        oep = null;
        return false;
    }

    /// <summary>
    /// px, pyに対して nx, ny がどっち方向にあるか
    /// x, yが線の左右どちら側にあるか
    /// </summary>
    public static int getDirection(double px, double py, double nx, double ny, double x, double y)
    {
        double co, si, dd, ll, dy;

        // The unit direction of p→n is (si, co). A zero-length line returns 0, which is also a
        // valid quadrant code.
        dd = nx - px;
        dy = ny - py;
        ll = Math.Sqrt(dd * dd + dy * dy);
        if (ll < zero_error)
            return 0;
        co = dy / ll;
        si = dd / ll;
        // dd is the distance along the line measured from its midpoint, negative before the
        // midpoint.
        dd = (x - px) * si + (y - py) * co - ll / 2;
        // ll is the cross product of the direction with (x − px, y − py), negative on the
        // clockwise side.
        ll = -(x - px) * co + (y - py) * si;

        // Encodes the result as 0..3: 1 = before the midpoint, 3 XOR-ed in for the clockwise side.
        // Example: p(0,0), n(2,0): the point (0.5, 1) gives 1, and (1.5, −1) gives 3.
        return (dd < 0 ? 1 : 0) ^ (ll < 0 ? 3 : 0);
    }
    #endregion

    #region 形状計算に使用するメソッド
    /// <summary>
    /// ０度を上方向にして、分割点と半周回転移動点との距離の１／２を半径とする
    /// 円弧上に原点からの角度がpfずつの極座標を計算する。
    /// pfは５度以下でも、１８０度以上でもだめ
    /// </summary>
    public static double splitAngle(int pf, double o1x, double o1y, double o2x, double o2y, double px, double py)
    {
        // v1 is the reference direction o1→o2. The step rot is in degrees because WPF
        // Matrix.Rotate takes degrees; pf = 8 gives 45°.
        Vector v1 = new Vector(o2x - o1x, o2y - o1y);
        double rot = 360.0 / pf;
        Vector v0 = new Vector(v1.X, v1.Y);
        Vector v3 = v0;
        // The unrotated reference line is the first candidate for the line through o1 that passes
        // closest to (px, py).
        double dist1 = Math.Abs(distLinePoint(
            new Point(o1x, o1y), new Point(o1x + v0.X, o1y + v0.Y),
            new Point(px, py)));
        // Tries each multiple of rot below 180°; directions 180° apart are the same line. With pf
        // = 8 the candidates are 0°, 45°, 90° and 135°.
        for (double dd = rot; dd < 180; dd += rot)
        {
            Matrix m = Matrix.Identity;
            m.Rotate(dd);
            v0 = m.Transform(v1);
            double dist0 = Math.Abs(distLinePoint(
                new Point(o1x, o1y), new Point(o1x + v0.X, o1y + v0.Y),
                new Point(px, py)));
            // Using <= means that on a tie the later rotation wins.
            if (dist0 <= dist1)
            {
                v3 = v0;
                dist1 = dist0;
            }
        }
        // Forces the chosen direction's signs from the quadrant of (px, py) relative to o1. The
        // returned Vector.AngleBetween is signed and in degrees.
        v3.X = px - o1x > 0 ? -Math.Abs(v3.X) : Math.Abs(v3.X);
        v3.Y = py - o1y > 0 ? Math.Abs(v3.Y) : -Math.Abs(v3.Y);

        // v3とv1の交差角度を求める
        return Vector.AngleBetween(v3, v1);
    }

    /// <summary>
    /// Uses (0, −1) as the reference direction.
    /// </summary>
    public static double splitAngle(int pf, double o1x, double o1y, double px, double py)
    {
        // o2 is one unit in −Y from o1, which is "up" in a Y-down screen frame.
        return splitAngle(pf, o1x, o1y, o1x, o1y - 1, px, py);
    }

    /// <summary>
    /// 直線の中心と直線の外周との交点を返す
    /// </summary>
    public static Point splitAnglePoint(int pf, double o1x, double o1y, double px, double py)
    {
        // The result lies at the same distance from o1 as (px, py).
        double dist = CadCom.dist(new Point(o1x, o1y), new Point(px, py));
        Vector v0 = new Vector(0, -dist);
        Matrix m = Matrix.Identity;

        // splitAngle returns degrees, which matches Matrix.Rotate.
        double rot = CadCom.splitAngle(pf, o1x, o1y, px, py);
        m.Rotate(rot);
        // Rotates the "up" vector of length dist to the selected split direction.
        v0 = m.Transform(v0);

        return new Point(o1x + v0.X, o1y + v0.Y);
    }
    #endregion

    #region 計算に使用する部品
    /// <summary>
    /// ポリゴンの面積計算
    /// </summary>
    public static double area(Point[] pts)
    {
        // Shoelace sum over the closed polygon. Fewer than three points give 0.
        int num_pts = pts.Length;
        if (num_pts < 3)
            return 0;
        // The closing edge from the last point back to the first is added first.
        double total = (pts[num_pts - 1].X * pts[0].Y) - (pts[0].X * pts[num_pts - 1].Y);
        for (int i = 1; i < num_pts; i++)
            total += (pts[i - 1].X * pts[i].Y) - (pts[i].X * pts[i - 1].Y);
        // The sum is not halved, so it is twice the signed area. Example: the unit square
        // (0,0),(1,0),(1,1),(0,1) gives 2; the sign follows the winding order.
        return total;
    }

    /// <summary>
    /// ポリゴンの面積計算
    /// </summary>
    public static double area(List<Point> pts)
    {
        int num_pts = pts.Count;
        if (num_pts < 3)
            return 0;
        double total = (pts[num_pts - 1].X * pts[0].Y) - (pts[0].X * pts[num_pts - 1].Y);
        for (int i = 1; i < num_pts; i++)
            total += (pts[i - 1].X * pts[i].Y) - (pts[i].X * pts[i - 1].Y);
        return total;
    }

    /// <summary>
    /// ポリゴンの面積計算
    /// </summary>
    public static double area(IEnumerable<Point> enumPoint)
    {
        // Same shoelace sum as the array overload, also not halved.
        double total = 0;
        // The sequence is enumerated twice (here and in the foreach), so it must be re-enumerable.
        IEnumerator<Point> first = enumPoint.GetEnumerator();
        // An empty sequence uses (0,0) as the first point, so the result is 0.
        Point? firstPoint = first.MoveNext() ? first.Current : new Point();
        Point? s1 = firstPoint;
        Point? s2 = firstPoint;
        // The first pass pairs the first point with itself and adds 0. With one or two points the
        // terms cancel to 0.
        foreach (Point point in enumPoint)
        {
            s2 = point;
            total += s1.Value.X * s2.Value.Y - s2.Value.X * s1.Value.Y;
            s1 = s2;
        }
        // Closes the polygon from the last point back to the first.
        total += (s2.Value.X * firstPoint.Value.Y) - (firstPoint.Value.X * s2.Value.Y);
        return total;
    }

    /// <summary>
    /// 直線と円弧の交点。０、１、２個
    /// </summary>
    public static Point[] crossLineAndArc(Point lsp, Point lep, Point asp, Point aep, double h)
    {
        Point center;
        double r;
        // The success flag is ignored; a degenerate arc leaves r = 0, and the next test then
        // returns no points.
        getArcParams(asp, aep, h, out center, out r);

        double a = distLinePoint(lsp, lep, center);
        // A line that only touches the circle (distance equal to r) gives no intersections.
        if (Math.Abs(a) >= r)
            return new Point[0];

        // lsp–lep is treated as a segment; each crossing is then kept only if it falls within the
        // arc's angular span.
        Point[] pt = crossSegAndCircle(lsp, lep, center, r);
        List<Point> pl = new List<Point>();
        foreach (Point p in pt)
        {
            if (isOnArc(p, asp, aep, h))
                pl.Add(p);
        }
        return pl.ToArray();
    }

    /// <summary>
    /// 2点を通る直線に他の点があるか
    /// </summary>
    public static double line(Point sp, Point ep, Point cp)
    {
        // Returns ax + by + c without normalising: 0 means cp is on the line, and the sign gives
        // the side, as described at getLineParams.
        double a, b, c;
        getLineParams(sp, ep, out a, out b, out c);
        // The magnitude equals the distance times |ep − sp|, not the distance itself.
        return a * cp.X + b * cp.Y + c;
    }

    /// <summary>
    /// 円と円の交点
    /// </summary>
    public static Point[] crossCircleAndCircle(Point acp, double ar, Point bcp, double br)
    {
        // d is the squared centre distance. e/d is the fraction of (dx, dy) from acp to the chord
        // between the intersections. f is the squared half-chord scaled by d.
        double dx = bcp.X - acp.X;
        double dy = bcp.Y - acp.Y;
        double d = dx * dx + dy * dy;
        double e = (d + ar * ar - br * br) / 2;
        double f = ar * ar * d - e * e;
        List<Point> pl = new List<Point>();
        // f < 0 means the circles do not meet; tangent circles (f = 0) give the same point twice.
        if (f >= 0)
        {
            f = Math.Sqrt(f);
            // Example: centres (0,0) and (1,0), both with radius 1: d = 1, e = 0.5, f = 0.75,
            // giving the points (0.5, −0.866) and (0.5, 0.866).
            double hx = (e * dx + f * dy) / d + acp.X;
            double hy = (e * dy - f * dx) / d + acp.Y;
            pl.Add(new Point(hx, hy));
            hx = (e * dx - f * dy) / d + acp.X;
            hy = (e * dy + f * dx) / d + acp.Y;
            pl.Add(new Point(hx, hy));
        }
        return pl.ToArray();
    }

    /// <summary>
    /// 直線と円の交点
    /// </summary>
    public static Point[] crossLineAndCircle(Point sp, Point ep, Point cp, double r)
    {
        // Despite their names, (sin, cos) is the unit direction of sp→ep; the line is unbounded.
        Vector v1 = new Vector(ep.X - sp.X, ep.Y - sp.Y);
        double sin = v1.X / v1.Length;
        double cos = v1.Y / v1.Length;
        Vector v2 = new Vector(cp.X - sp.X, cp.Y - sp.Y);
        // dist is the signed perpendicular distance of the centre from the line, and len becomes
        // r² − dist².
        double dist = (sin * v2.Y) - (cos * v2.X);
        double len = (r * r) - (dist * dist);
        // slen is the position of the centre's foot along the line; the two crossings lie at slen
        // ± sqrt(len).
        double slen = (sin * v2.X) + (cos * v2.Y);
        List<Point> pl = new List<Point>();
        // A tangent line (len == 0) yields no points.
        if (len > 0)
        {
            len = Math.Sqrt(len);
            slen += len;
            pl.Add(new Point(sp.X + sin * slen, sp.Y + cos * slen));
            slen -= 2 * len;
            pl.Add(new Point(sp.X + sin * slen, sp.Y + cos * slen));
        }
        return pl.ToArray();
    }

    /// <summary>
    /// 直線と円の交点
    /// </summary>
    public static Point[] crossSegAndCircle(Point sp, Point ep, Point cp, double r)
    {
        Vector v1 = new Vector(ep.X - sp.X, ep.Y - sp.Y);
        double sin = v1.X / v1.Length;
        double cos = v1.Y / v1.Length;
        Vector v2 = new Vector(cp.X - sp.X, cp.Y - sp.Y);
        double dist = (sin * v2.Y) - (cos * v2.X);
        double len = (r * r) - (dist * dist);
        double slen = (sin * v2.X) + (cos * v2.Y);
        List<Point> pl = new List<Point>();
        if (len > 0)
        {
            len = Math.Sqrt(len);
            slen += len;
            Point p1 = new Point(sp.X + sin * slen, sp.Y + cos * slen);
            // Same crossing computation as crossLineAndCircle; each point is kept only if
            // isOnlineSpan accepts it with the default tolerance of 1.
            if (isOnlineSpan(p1, sp, ep))
                pl.Add(p1);
            slen -= 2 * len;
            Point p2 = new Point(sp.X + sin * slen, sp.Y + cos * slen);
            if (isOnlineSpan(p2, sp, ep))
                pl.Add(p2);
        }
        return pl.ToArray();
    }

    /// <summary>
    /// 円と円弧の交点
    /// </summary>
    public static Point[] crossArcAndArc(
        Point asp, Point aep, double ah, Point bsp, Point bep, double bh)
    {
        Point ac, bc;
        double ar, br;

        // The success flags are ignored; the circle–circle computation below matches
        // crossCircleAndCircle.
        getArcParams(asp, aep, ah, out ac, out ar);
        getArcParams(bsp, bep, bh, out bc, out br);

        double dx = bc.X - ac.X;
        double dy = bc.Y - ac.Y;
        double d = dx * dx + dy * dy;
        double e = (d + ar * ar - br * br) / 2;
        double f = ar * ar * d - e * e;

        List<Point> pl = new List<Point>();
        // Each circle crossing is kept only if it is on the bulge side of both chords; the line
        // coefficients double as the arcs' side tests.
        if (f >= 0)
        {
            double l, m, n, o, p, q, r;
            getLineParams(asp, aep, out l, out m, out n);	//円弧のパラメータ（ax + by + c = 0）を兼ねている
            getLineParams(bsp, bep, out p, out q, out r);	//円弧のパラメータ（ax + by + c = 0）を兼ねている

            double hx, hy;
            f = Math.Sqrt(f);

            hx = (e * dx + f * dy) / d + ac.X;
            hy = (e * dy - f * dx) / d + ac.Y;
            // The strict > 0 drops crossings that lie exactly on either chord line.
            if (-(l * hx + m * hy + n) * ah > 0 && -(p * hx + q * hy + r) * bh > 0)
                pl.Add(new Point(hx, hy));

            hx = (e * dx - f * dy) / d + ac.X;
            hy = (e * dy + f * dx) / d + ac.Y;
            if (-(l * hx + m * hy + n) * ah > 0 && -(p * hx + q * hy + r) * bh > 0)
                pl.Add(new Point(hx, hy));
        }
        return pl.ToArray();
    }

    // 二つのベクトルの作る角度を求める
    // なす角（ラジアン）
    public static double rad(Vector a, Vector b)
    {
        // atan2(cross, dot) gives the signed angle from a to b in radians, in (−π, π].
        double val0 = Vector.CrossProduct(a, b);
        double val1 = Vector.Multiply(a, b);
        return Math.Atan2(val0, val1);
    }

    // 二つのベクトルの作る角度を求める
    // なす角（ラジアン）
    public static double rad(Point a, Point b, Point c)
    {
        // Angle at vertex b from b→a to b→c. Example: a(1,0), b(0,0), c(0,1) gives π/2; swapping a
        // and c gives −π/2.
        Vector v1 = new Vector(a.X - b.X, a.Y - b.Y);
        Vector v2 = new Vector(c.X - b.X, c.Y - b.Y);
        return rad(v1, v2);
    }

    // 二つのベクトルの作る角度を求める
    // なす角（ラジアン）
    public static double prad(Point a, Point b, Point c)
    {
        Vector v1 = new Vector(a.X - b.X, a.Y - b.Y);
        Vector v2 = new Vector(c.X - b.X, c.Y - b.Y);
        double rt = rad(v1, v2);
        // Moves negative angles into [0, 2π); the swapped example gives 3π/2.
        if (rt < 0)
            rt = Math.PI * 2 + rt;
        return rt;
    }

    // 二つのベクトルの作る角度で座標の変換をする
    // なす角（ラジアン）
    public static Point revConvPoint(Point po, Point bp, double co, double si)
    {
        // Translates po so that bp is the origin, then rotates by the angle whose cosine and sine
        // are co and si, using the matrix [co si; −si co].
        Vector v0 = new Vector(po.X - bp.X, po.Y - bp.Y);
        // Example: co = 0, si = 1 maps the offset (1,0) to (0, −1).
        Point hp = new Point(co * v0.X + si * v0.Y, -si * v0.X + co * v0.Y);
        return hp;
    }
    #endregion

    #region WPFで独自開発するメソッド

    /// <summary>
    /// Pointのリストの最小点と最大点を返す。
    /// </summary>
    public static void getMinMax(List<Point> po, ref Point minp, ref Point maxp)
    {
        // Axis-aligned bounding box. The list must be non-empty, because po[0] is read before any
        // check.
        minp.X = po[0].X;
        minp.Y = po[0].Y;
        maxp.X = minp.X;
        maxp.Y = minp.Y;
        for (int i = 1; i < po.Count; i++)
        {
            minp.X = Math.Min(minp.X, po[i].X);
            minp.Y = Math.Min(minp.Y, po[i].Y);
            maxp.X = Math.Max(maxp.X, po[i].X);
            maxp.Y = Math.Max(maxp.Y, po[i].Y);
        }
    }

    /// <summary>
    /// n:m で線上を分割した点の算出
    /// </summary>
    public static Point naibunTen(Point sp, Point ep, int n, int m)
    {
        // Weights sp by n and ep by m, so the point divides the segment with sp-distance :
        // ep-distance = m : n. Example: n = 1, m = 3 gives the point 3/4 of the way to ep. n + m
        // must not be 0.
        return new Point((n * sp.X + m * ep.X) / (n + m), (n * sp.Y + m * ep.Y) / (n + m));
    }

    /// <summary>
    /// 計算の結果が誤差の範囲で小さくなった場合に補助する
    /// 引数の条件の量子化誤差で値を返す
    /// </summary>
    public static double norm(double d)
    {
        // Rounds to round_column (3) decimals with Math.Round's default midpoint-to-even rule;
        // 1.23456 becomes 1.235.
        return Math.Round(d, Math.Abs(round_column));
    }

    /// <summary>
    /// Midpoint of the segment a–b.
    /// </summary>
    public static Point lineCenter(Point a, Point b)
    {
        return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
    }

    /// <summary>
    /// Vector from s to e.
    /// </summary>
    public static Vector point2Vector(Point s, Point e)
    {
        return new Vector(e.X - s.X, e.Y - s.Y);
    }

    /// <summary>
    /// 左上を location に置き、angle 度回した width x height の矩形を mt で移動・回転・拡大縮小する
    /// </summary>
    public static void transformBox(Matrix mt, ref Point location, ref double width, ref double height, ref double angle)
    {
        // angle is in degrees and converted to radians. ux and uy are the box's unit width and
        // height directions after the transform; Matrix.Transform on a Vector ignores translation.
        double rad = angle * Math.PI / 180;
        // 矩形の横と縦の向きを変形して、大きさの倍率と新しい角度を求める
        Vector ux = mt.Transform(new Vector(Math.Cos(rad), Math.Sin(rad)));
        // Their lengths after the transform are the scale factors for width and height.
        Vector uy = mt.Transform(new Vector(-Math.Sin(rad), Math.Cos(rad)));
        // 鏡映(反転)では画像を裏返せないので、鏡映した範囲に裏返さずに置く(右上の角が左上になる)
        bool mirror = mt.Determinant < 0;
        // A negative determinant means a reflection. The top-right corner is transformed instead,
        // so it becomes the new top-left and the box stays unflipped. Example: scale(−1,1),
        // location (0,0), width 10 gives location (−10, 0).
        location = mt.Transform(mirror ? location + new Vector(Math.Cos(rad), Math.Sin(rad)) * width : location);
        // Width and height are scaled by how much the transform stretches each box axis.
        width *= ux.Length;
        height *= uy.Length;
        // Reversing ux under reflection keeps the reported angle consistent with the unflipped
        // placement; in the example the angle stays 0.
        if (mirror) ux = -ux;
        // The new angle is measured from the transformed width direction and returned in degrees.
        angle = Math.Atan2(ux.Y, ux.X) * 180 / Math.PI;
    }

    #endregion

    #region 20220709_3

    /// <summary>
    /// 値がほぼ等しいである事の確認をします
    /// </summary>
    public static bool almostEqu(double a, double b)
    {
        // Strict comparison: a difference of exactly zero_error is not equal.
        return Math.Abs(a - b) < zero_error;
    }

    /// <summary>
    /// 座標がほぼ等しいである事の確認をします
    /// </summary>
    public static bool almostEqu(Point a, Point b)
    {
        // Each axis is checked separately, so this is a square tolerance box, not a circle.
        return Math.Abs(a.X - b.X) < zero_error && Math.Abs(a.Y - b.Y) < zero_error;
    }

    /// <summary>
    /// 座標系をTransformMatrixを使っている時に全く同じであることの確認をする
    /// </summary>
    public static bool almostZero(double a)
    {
        // Same tolerance as almostEqu, applied to a single value.
        return Math.Abs(a) < zero_error;
    }

    #endregion

    #region 20220710_4 アンカー働かず除去用

    /// <param name="ap">開始点</param>
    /// <param name="cp">直交点</param>
    /// <param name="bp">終了点</param>
    /// <param name="mp">移動点</param>
    public static bool filletPoint(
        Point ap, Point cp, Point bp, Point mp,
        out Point na, out Point nb, out double r, out double h)
    {
        // Builds a fillet arc in the corner cp between the legs toward ap and bp. The arc's
        // midpoint lies on the angle bisector at the projection of mp onto that bisector. It
        // outputs the tangent points na and nb, the radius r and the arc height h in the
        // getArcParams convention.
        Vector ahz = new Vector(ap.X - cp.X, ap.Y - cp.Y);
        Vector bhz = new Vector(bp.X - cp.X, bp.Y - cp.Y);
        double distA = ahz.Length;
        double distB = bhz.Length;
        ahz.Normalize();
        bhz.Normalize();
        // より原点に近い許容値（双方近い場合は交点が求められない）
        Vector ghz = new Vector(ahz.X + bhz.X, ahz.Y + bhz.Y);
        ghz.Normalize();
        Vector rhz = new Vector(mp.X - cp.X, mp.Y - cp.Y);
        double rr1 = rhz.X * ghz.X + rhz.Y * ghz.Y;
        double  rr2 = 0;

        // Both legs need length, and mp must project onto the bisector on the inner side of the
        // corner.
        if (distA * distB > 0 && rr1 > 0)
        {
            // theta is the cosine of the corner angle. sintp and costp are the sine and cosine of
            // half the angle, from the half-angle identities.
            double theta = ahz.X * bhz.X + ahz.Y * bhz.Y;
            double sintp = Math.Sqrt((1 - theta) / 2);
            double costp = Math.Sqrt((1 + theta) / 2);
            double ss = Math.Sqrt(rr1 * rr1 + rr2 * rr2);
            // The arc's midpoint is R(1 − sin)/sin from the corner and must equal ss. Solving
            // gives the tangent length L = ss·cos/(1 − sin).
            double l1 = costp * ss / (1 - sintp);
            // The radius is R = L·tan(half angle).
            double h1 = l1 * sintp / costp;
            // Both tangent points must lie strictly inside the legs, with a zero_error margin;
            // otherwise the fillet does not fit.
            if (l1 < distA - zero_error && l1 < distB - zero_error)
            {
                r = h1;
                na = new Point(l1 * ahz.X + cp.X, l1 * ahz.Y + cp.Y);
                nb = new Point(l1 * bhz.X + cp.X, l1 * bhz.Y + cp.Y);
                // temp is the arc's midpoint on the bisector; its distance from the chord na–nb is
                // the arc height.
                Point temp = new Point(rr1 * ghz.X + cp.X, rr1 * ghz.Y + cp.Y);

                // The sign is flipped so that h is positive on the bulge side getArcParams uses.
                // Example: corner (0,0), legs toward (10,0) and (0,10), mp(1,1) gives L ≈ 3.414, r
                // ≈ 3.414 and h = 1.
                h = -CadCom.distLinePoint(na, nb, temp);
                return true;
            }
        }
        // On failure both tangent points are set to mp and r and h are 0.
        na = nb = mp;
        r = h = 0;
        return false;
    }

    /// <param name="mp">指定された移動点</param>
    /// <param name="onPosition">90度に回転している事が条件</param>
    public static Point filletPosition(
        Point ap, Point cp, Point bp, Point mp, position onPosition)
    {
        // WHユニット、後面ユニットのオフセットに使用
        // https://risalc.info/src/triangle-to-line.html#four
        //  角度ａと角度ｂからなる三角形を考え、元線となる
        //　角度等分線との交点から別の分割線を４０当分線
        //　切断面が鋭角の場合は分割線と交差する切り落としライン
        //　計算にはベクトルが必要となる
        // https://risalc.info/src/vector1.html
        // 法線、垂直線ベクトルは常にPIの倍数が加算される事に注意
        // 座標軸はＸが右方向、Ｙが下方向の場合とＹが上方向の場合の２方法ある
        // 双方の座標軸でx座標が同じでy座標に-1を掛けたものが法線方向
        Vector ahz = new Vector(ap.X - cp.X, ap.Y - cp.Y); // ベクトル
        Vector bhz = new Vector(bp.X - cp.X, bp.Y - cp.Y); // ベクトル
        double distA = ahz.Length; // ベクトルの長さ
        double distB = bhz.Length; // ベクトルの長さ
        ahz.Normalize(); // ベクトルの長さを１に 
        bhz.Normalize(); // ベクトルの長さを１に 
                         // より原点に近い許容値（双方近い場合は交点が求められない）
        Vector ghz = new Vector(ahz.X + bhz.X, ahz.Y + bhz.Y); // ベクトルの合成
        ghz.Normalize(); // ベクトルの長さを１に 
        Vector rhz = new Vector(mp.X - cp.X, mp.Y - cp.Y); // ベクトル
        double rr1 = rhz.X * ghz.X + rhz.Y * ghz.Y; // 移動点との距離
        double rr2 = 0; // ベクトルの単純計算では判定できないので左右方向はみなさない

        // The same fit conditions and tangent length as filletPoint, except that the leg-length
        // check has no zero_error margin.
        if (distA * distB > 0 && rr1 > 0)
        {
            double theta = ahz.X * bhz.X + ahz.Y * bhz.Y; // ベクトルの内積
            double sintp = Math.Sqrt((1 - theta) / 2);
            double costp = Math.Sqrt((1 + theta) / 2);
            // 高さ１で交点から距離１での長さの点から距離１での点に変換する
            double l1 = costp / (1 - sintp) * Math.Sqrt(rr1 * rr1 + rr2 * rr2);

            // costp = 0 would make the tan(half angle) below divide by zero.
            if (l1 < distA && l1 < distB && costp != 0)
            {
                Point h1 = new Point(l1 * ahz.X + cp.X, l1 * ahz.Y + cp.Y);
                Point h2 = new Point(l1 * bhz.X + cp.X, l1 * bhz.Y + cp.Y);

                // 90度の線上に図形を配置した場合に見かけ上の高さが等しい
                // sinの比率と見かけの高さを乗じた長さ
                Point v1 = onPosition(h1);
                Point v2 = onPosition(h2);
                double rr;
                double d1 = CadCom.dist(h1, v1);
                double d2 = CadCom.dist(h2, v2);
                // On a tie the second tangent point (h2) is used.
                if (d1 < d2)
                {
                    rr = CadCom.dist(cp, v1);
                }
                else
                {
                    rr = CadCom.dist(cp, v2);
                }
                // ll is the radius of a fillet with tangent length rr, because R = L·tan(half
                // angle).
                double ll = rr * sintp / costp;

                // 直交点からの距離
                rr = Math.Sqrt(rr * rr + ll * ll) - ll;

                // sqrt(rr² + ll²) − ll is the corner-to-centre distance minus the radius, so the
                // returned point is that fillet's arc midpoint on the bisector.
                return new Point(rr * ghz.X + cp.X, rr * ghz.Y + cp.Y);
            }
        }
        // When the fillet does not fit, the movement point is returned unchanged.
        return mp;
    }
    #endregion

}

/*
 * Collects wall segments by their endpoints and builds a four-corner outline for each endpoint
 * where walls meet or end. AddPoint records, per endpoint, up to two directions and widths coming
 * from different walls. It keeps the second direction that is most sideways to the first and folds
 * nearly parallel walls into one direction. makePolygons then walks every recorded point, computes
 * its corners through CadCom.offsetPoint, picks a wall color and passes the corners to a callback.
 * AddPoint has to be called for all walls before makePolygons.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Media;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;

namespace IxbeZo.CadLib
{
    class Kabeatu
    {
        /// <summary>
        /// Keyed by the exact Point value, so two segment ends join only when their coordinates are
        /// exactly equal.
        /// </summary>
        Dictionary<Point, kabePoint> kabelist = new Dictionary<Point, kabePoint>();

        /// <summary>
        /// Per-endpoint record: ct tells how many of the two slots in v and w are filled, and slot
        /// 1 stays zero until a second wall or makePolygons fills it.
        /// </summary>
        class kabePoint
        {
            public CadDraws kabe;
            public Point po;
            public int ct;
            public Tuple<double, double, double>[] v;
            public double[] w;
            public Point[] pl;

            public kabePoint(CadDraws k, Point po, double a, double b, double c, double width)
            {
                this.kabe = k;
                this.po = po;
                this.v = new Tuple<double, double, double>[2];
                this.w = new double[2];
                this.v[0] = new Tuple<double, double, double>(a, b, c);
                this.v[1] = new Tuple<double, double, double>(0d, 0d, 0d);
                this.w[0] = width;
                this.w[1] = 0d;
                this.pl = new Point[4];
                this.ct = 1;
            }
        }

        /// <summary>
        /// Each end is registered with its direction pointing toward the other end, so a shared
        /// endpoint sees every wall heading away from it.
        /// </summary>
        public void AddPoint(CadDraws kabe, Point sp, Point ep, double width)
        {
            if (kabelist.ContainsKey(sp))
            {
                AddPoint(kabe, kabelist[sp], sp, ep, width);
            }
            else
            {
                AddPoint(kabe, null, sp, ep, width);
            }

            if (kabelist.ContainsKey(ep))
            {
                AddPoint(kabe, kabelist[ep], ep, sp, width);
            }
            else
            {
                AddPoint(kabe, null, ep, sp, width);
            }
        }

        private void AddPoint(CadDraws kabe, kabePoint kp, Point sp, Point ep, double width)
        {
            Double a, b, c;
            CadCom.getHoukouyogen(sp, ep, out a, out b, out c);
            if (kp == null)
            {
                kabelist.Add(sp, new kabePoint(kabe, sp, a, b, c, width));
            }
            else
            {
                if (kp.ct == 0)
                {
                    kp.w[0] = width;
                    kp.v[0] = new Tuple<double, double, double>(a, b, c);
                    kp.ct = 1;
                }
                else
                {
                    // A segment from the same wall object as the first one adds no second
                    // direction.
                    if (kp.kabe != kabe)
                    {
                        double s = Math.Abs(Math.Atan2((kp.v[0].Item1 * b - kp.v[0].Item2 * a), (kp.v[0].Item1 * a + kp.v[0].Item2 * b)));
                        // Only this value is used: the magnitude of the cross product of the first
                        // and new directions, near 0 for parallel walls and larger the more
                        // sideways they run.
                        s = Math.Abs(kp.v[0].Item1 * b - kp.v[0].Item2 * a);
                        double s1 = 0d;
                        if (kp.ct == 1)
                        {
                            // A nearly parallel second wall keeps a single direction but widens it
                            // to the larger width; setting s to 0 stops it being stored below.
                            if (s < 0.001)
                            {
                                kp.w[0] = Math.Max(kp.w[0], width);
                                s = 0d;
                            }
                        }
                        else
                        {
                            // With two directions already stored, s1 measures how sideways the
                            // current second one is against the first.
                            s1 = Math.Abs(kp.v[0].Item1 * kp.v[1].Item2 - kp.v[0].Item2 * kp.v[1].Item1);
                        }
                        // With one direction stored, any non-parallel wall passes because s1 is 0;
                        // with two stored, the new one replaces slot 1 only if it runs more
                        // sideways to the first.
                        if (s > s1)
                        {
                            kp.w[1] = width;
                            kp.v[1] = new Tuple<double, double, double>(a, b, c);
                            kp.ct = 2;
                        }
                    }
                }
            }
        }

        public delegate void makeDataCallback(Point[] pos, Color color);

        public void makePolygons(makeDataCallback callback, double defw)
        {
            foreach (var pair in kabelist)
            {
                kabePoint ko = pair.Value;
                // An endpoint with a single wall gets a perpendicular (-y, x) second direction of
                // the same width, so an open end still yields four corners.
                if (ko.ct == 1)
                {
                    ko.w[1] = ko.w[0];
                    ko.v[1] = new Tuple<double, double, double>(-ko.v[0].Item2, ko.v[0].Item1, 0d);
                }
                if (ko.ct > 0)
                {
                    // Half widths, because each offset runs to one side of the wall's center line.
                    double w0 = ko.w[0] / 2d;
                    double w1 = ko.w[1] / 2d;

                    // Points 2000 units out along each direction give offsetPoint the lines
                    // through ko.po; the corners go +v0/+v1, +v1/-v0, -v0/-v1, -v1/+v0 in turn.
                    var sp = new Point(ko.v[0].Item1 * 2000d + ko.po.X, ko.v[0].Item2 * 2000d + ko.po.Y);
                    var ep = new Point(ko.v[1].Item1 * 2000d + ko.po.X, ko.v[1].Item2 * 2000d + ko.po.Y);
                    ko.pl[0] = CadCom.offsetPoint(ep, ko.po, sp, w0, w1);
                    sp = ep;
                    ep = new Point(ko.v[0].Item1 * -2000d + ko.po.X, ko.v[0].Item2 * -2000d + ko.po.Y);
                    ko.pl[1] = CadCom.offsetPoint(ep, ko.po, sp, w1, w0);
                    sp = ep;
                    ep = new Point(ko.v[1].Item1 * -2000d + ko.po.X, ko.v[1].Item2 * -2000d + ko.po.Y);
                    ko.pl[2] = CadCom.offsetPoint(ep, ko.po, sp, w0, w1);
                    sp = ep;
                    ep = new Point(ko.v[0].Item1 * 2000d + ko.po.X, ko.v[0].Item2 * 2000d + ko.po.Y);
                    ko.pl[3] = CadCom.offsetPoint(ep, ko.po, sp, w1, w0);

                    // A white setting is swapped for black.
                    var col = CommonUtils.GetColor(AppStorage.Instance.CadSetting?.KabeColor);
                    if(col == Colors.White)
                    {
                        col = Colors.Black;
                    }

                    var kabes = ko.kabe.getLayerAttr(CadFigure.Layer.Wall);
                    // The wall layer's own color wins unless the layer list is null or its first
                    // entry is black.
                    var color = kabes != null && kabes[0].color != Colors.Black ? kabes[0].color : col;

                    if (callback != null)
                    {
                        // ko.pl is the same array every time, so a later call overwrites the
                        // corners the callback received before.
                        callback(ko.pl, color);
                    }

                }
            }
        }
    }
}

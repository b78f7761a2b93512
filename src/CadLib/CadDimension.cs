/*
 * Keeps a linear dimension as three points and rebuilds from them a group of two extension lines,
 * a dimension line and a length label. The static makeForm does the geometry, and makeCadElement
 * turns its output into CadLine and CadText items through two callbacks, clearing Items each time.
 * modified and transform both rebuild. A label the user has moved survives rebuilding through
 * IsModifiedTextPos and the stored location and angle, which TranformedText sets and modified
 * clears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;
using Svg;
using Svg.Transforms;

namespace IxbeZo.CadLib
{
    public class CadDimension : CadGroup, ICadDrawable, ICadSVG, ICadQuark, ICadText
    {
        /// <summary>
        /// Tags of the items makeCadElement creates; getLine, getExtention and getName find them by
        /// tag.
        /// </summary>
        public const string TagNumber = "number";
        public const string TagLine = "line";
        public const string TagExtention1 = "ext1";
        public const string TagExtention2 = "ext2";
        [System.Xml.Serialization.XmlIgnore]
        public Point[] pos = new Point[3];
        [System.Xml.Serialization.XmlAttribute("Points")]
        public string xml_Point
        {
            get
            {
                PointListConverter plc = new PointListConverter();
                return plc.ConvertToString(this.pos.ToList());
            }
            set
            {
                TypeConverter tc = new PointListConverter();
                this.pos = ((List<Point>)tc.ConvertFromString(value)).ToArray();
            }
        }
        [System.Xml.Serialization.XmlAttribute] public double dim = 0;
        /// <summary>
        /// A non-blank value replaces the measured length as label text.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public string EditedNumText = "";
        [System.Xml.Serialization.XmlAttribute] public bool IsDispText = true;
        /// <summary>
        /// While set, rebuilding places the label at StoredTextLocation and StoredTextAngle
        /// (radians) instead of the computed place.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public bool IsModifiedTextPos = false;
        [System.Xml.Serialization.XmlAttribute] public double StoredTextAngle = 0;
        public Point StoredTextLocation { get; set; }
        [System.Xml.Serialization.XmlAttribute("StoredTextLocation")] 
        public string xml_location
        {
            get
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                return tc.ConvertToInvariantString(this.StoredTextLocation);
            }
            set
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                this.StoredTextLocation = (Point)tc.ConvertFromInvariantString(value);
            }
        }

        /// <summary>
        /// type is 0 and 1 for the extension lines at pos[0] and pos[1], 2 for the dimension line.
        /// </summary>
        public delegate void makeLine(Point s, Point e, int type);
        public delegate void makeNumber(Point p, double angle, string s);

        public CadDimension()
        {
            this.drawLayer = CadFigure.Layer.Dimension;
            this.selectLayer = CadFigure.Layer.Dimension;
        }
        /// <summary>
        /// dim, pos, the items, the text edit and the label position fields are copied to the clone.
        /// </summary>
        public override CadElement clone()
        {
            CadDimension rc = new CadDimension();
            this.copyTo(rc);
            rc.dim = this.dim;
            rc.pos = (Point[])this.pos.Clone();
            rc.EditedNumText = this.EditedNumText;
            rc.IsDispText = this.IsDispText;
            rc.IsModifiedTextPos = this.IsModifiedTextPos;
            rc.StoredTextAngle = this.StoredTextAngle;
            rc.StoredTextLocation = this.StoredTextLocation;
            rc.Items = this.Items.Select(x => x.clone()).ToList();
            return rc;
        }
        public CadLine getLine()
        {
            return (CadLine)this.Items?.Where(x => x.tag.Equals(TagLine))?.FirstOrDefault();
        }
        public List<CadElement> getExtention()
        {
            return this.Items?.Where(x => x.tag.Equals(TagExtention1) || x.tag.Equals(TagExtention2))?.ToList();
        }

        /// <summary>
        /// At most two decimals and no trailing zeros: 1000 gives 1000, 1234.5 gives 1234.5, 0.456
        /// gives 0.46.
        /// </summary>
        public static string makeString(double d)
        {
            return d.ToString("#####0.##");
        }

        /// <summary>
        /// Any edit discards a hand-placed label and returns it to its computed place.
        /// </summary>
        public override void modified()
        {
            IsModifiedTextPos = false;
            makeCadElement();
        }

        /// <summary>
        /// Returns extension lines ans[0]-ans[2] and ans[1]-ans[3], dimension line ans[2]-ans[3]
        /// and label point ans[4]. Example: pos (0,0), (1000,0), pos[2] 800 above gives line_far
        /// -800 and label (500,-941); after the flip, extension lines run from y -300 to -800.
        /// </summary>
        public static Point[] makeForm(Point[] pos, out bool upFlag, out double kakudo)
        {
            Point[] ans = new Point[5];
            Vector v = new Vector(pos[1].X - pos[0].X, pos[1].Y - pos[0].Y);
            double farDistance = v.Length;
            v.Normalize();
            double offsetDistance = CadCom.distLinePoint(pos[0], pos[1], pos[2]);
            Matrix m = Matrix.Identity;
            // Rotate(-90) turns v = (x, y) into (y, -x); pos[2] is moved that way from pos[1] at
            // the same distance, changing the caller's array.
            m.Rotate(-90);
            Vector outer = m.Transform(v);
            pos[2] = new Point(pos[1].X + outer.X * offsetDistance, pos[1].Y + outer.Y * offsetDistance);
            // Signed distance of pos[2] along the normal (-v.Y, v.X).
            double line_far = ((pos[2].X - pos[0].X) * -v.Y + (pos[2].Y - pos[0].Y) * v.X);
            // Keeps text from reading upside down: (1,0) and (-1,0) both give 0°, (0,1) and (0,-1)
            // both -90°.
            if ((v.X > 0 && Math.Abs(v.Y) <= v.X)
                || (v.Y < 0 && v.Y < -Math.Abs(v.X)))
            {
                kakudo = -Math.Atan2(-v.Y, v.X) * 180 / Math.PI;
                upFlag = true;
            }
            else
            {
                kakudo = -Math.Atan2(v.Y, -v.X) * 180 / Math.PI;
                upFlag = false;
            }

            // The label sits 141 units off the line on the side set by upFlag; it uses the signed
            // line_far, so it comes before the flip.
            double offsetX = upFlag ? 141 : -141;
            ans[4].X = pos[0].X + farDistance / 2 * v.X - (line_far - offsetX) * v.Y;
            ans[4].Y = pos[0].Y + farDistance / 2 * v.Y + (line_far - offsetX) * v.X;
            // Afterwards line_far is positive and the normal leads toward pos[2].
            if (line_far < 0)
            {
                line_far = -line_far;
                v.X = -v.X;
                v.Y = -v.Y;
            }
            // Extension lines are 500 long, ending on the dimension line; under 500 they start
            // past the measured point.
            ans[0].X = pos[0].X - (line_far - 500) * v.Y; // -ハネ
            ans[0].Y = pos[0].Y + (line_far - 500) * v.X; // -ハネ
            ans[1].X = pos[1].X - (line_far - 500) * v.Y; // -ハネ
            ans[1].Y = pos[1].Y + (line_far - 500) * v.X; // -ハネ
            ans[2].X = pos[0].X - line_far * v.Y;
            ans[2].Y = pos[0].Y + line_far * v.X;
            ans[3].X = pos[1].X - line_far * v.Y;
            ans[3].Y = pos[1].Y + line_far * v.X;
            return ans;
        }

        public string getAutoSting() { return makeString(CadCom.dist(pos[0], pos[1])); }

        /// <summary>
        /// The number callback runs first, so makeCadElement adds the label before the three lines.
        /// </summary>
        public void makeForm(makeLine lineCallback, makeNumber numberCallback)
        {
            double kakudo;
            bool upFlag;
            Point[] ans = makeForm(pos, out upFlag, out kakudo);
            CadText text = (CadText)this.Items.FirstOrDefault(x => x is CadText);

            string s = !string.IsNullOrWhiteSpace(this.EditedNumText) ? this.EditedNumText : makeString(CadCom.dist(pos[0], pos[1]));
            numberCallback(ans[4], kakudo, s);
            lineCallback(ans[0], ans[2], 0);
            lineCallback(ans[1], ans[3], 1);
            lineCallback(ans[2], ans[3], 2);
            return;
        }

        /// <summary>
        /// Every line is black, unfilled, size 1 on the Dimension layer; only the dimension line
        /// takes the Sunpou_pattern end style.
        /// </summary>
        public void makeCadElement()
        {
            this.Items.Clear();
            this.makeForm(delegate (Point s, Point e, int t)
            {
                CadLine l = new CadLine();
                l.tag = (new string[] { TagExtention1, TagExtention2, TagLine })[t];
                this.Items.Add(l);
                l.attr.color = Colors.Black;
                l.attr.isFill = false;
                l.attr.PenSize = 1;
                l.drawLayer = CadFigure.Layer.Dimension;
                l.selectLayer = CadFigure.Layer.Dimension;
                CadGeometry cg = new CadGeometry();
                l.geo = cg;
                cg.loop = false;
                GeomPoint[] gp = new GeomPoint[2];
                gp[0] = new GeomPoint() { Point = s };
                gp[1] = new GeomPoint() { Point = e };
                cg.Add(gp[0]);
                cg.Add(gp[1]);
                if (t == 2)
                {
	                var lst = SettingsStorage.Instance.UserSetting.Sunpou_pattern;
	                l.attr.startStyle = l.attr.endStyle = (LineType)lst;
                }
                return;
            }, delegate (Point p, double angle, string s)
            {
                CadText text = new CadText();
                text.tag = CadDimension.TagNumber;
                text.drawLayer = CadFigure.Layer.Dimension;
                text.selectLayer = CadFigure.Layer.Dimension;
                this.Items.Add(text);
                text.Text = s;
                // Otherwise the computed angle, converted from degrees to radians, is used and
                // stored so TranformedText can detect later moves.
                if (this.IsModifiedTextPos)
                {
                    text.Angle = this.StoredTextAngle;
                    text.Location = this.StoredTextLocation;
                }
                else
                {
                    text.Angle = angle / 180 * Math.PI;
                    text.Location = p;
                    this.StoredTextAngle = text.Angle;
                    this.StoredTextLocation = text.Location;
                }
                // Dimensions tagged auto follow the global Sunpou_visible setting; others follow
                // IsDispText.
                if (this.tag == "auto")
                {                    
                    text.visible = SettingsStorage.Instance.UserSetting.Sunpou_visible == 1;
                }
                else
                {
                    text.visible = this.IsDispText;
                }               
                return;
            }
            );
        }

        /// <summary>
        /// The stored text position and angle are transformed with pos when IsModifiedTextPos is
        /// set (the angle turned round on a mirror, as CadText.transform does).
        /// </summary>
        public override void transform(Matrix mt)
        {
            for (int i = 0; i < pos.Count(); i++)
            {
                pos[i] = mt.Transform(pos[i]);
            }
            if (this.IsModifiedTextPos)
            {
                this.StoredTextLocation = mt.Transform(this.StoredTextLocation);
                Vector d = mt.Transform(new Vector(Math.Cos(this.StoredTextAngle), Math.Sin(this.StoredTextAngle)));
                // 鏡映(反転)では向きを逆にして、文字が逆さまにならないようにする
                if (mt.Determinant < 0) d = -d;
                this.StoredTextAngle = Math.Atan2(d.Y, d.X);
            }
            // Rebuilding also re-snaps pos[2] through makeForm.
            this.makeCadElement();
        }

        /// <summary>
        /// False when there is no CadText item.
        /// </summary>
        public bool CheckMake()
        {

            CadText t = (CadText)this.Items.Find(x => x is CadText);
            // The check is only against the text that makeString gives for NaN.
            if (t != null && t.Text != makeString(double.NaN)) return true;//カクズケ法使用中かをトリガーにしたかったが一考の余地あり。カクズケ固で寸法打つルーチンが躓く だからNAN囲いが必要
            return false;
        }

        /// <summary>
        /// Called with the label after it moved; any change of location or angle is stored and
        /// marks it hand-placed until modified.
        /// </summary>
        public void TranformedText(CadText ct) //テキストが動いたCADファイル
        {
            if (this.StoredTextLocation != ct.Location
                || this.StoredTextAngle != ct.Angle)
            {
                this.StoredTextLocation = ct.Location;
                this.StoredTextAngle = ct.Angle;
                this.IsModifiedTextPos = true;
            }
        }

        public override int getFilterType(CadFigure.Layer layer)
        {
            return IxbeZo.Views.Info.FilterType.Sunpou.MaskBit();
        }
        /// <summary>
        /// Each ICadSVG item becomes a child of one SVG group; other items are left out.
        /// </summary>
        public Svg.SvgElement makeSvg(CadFigure.Layer layer, CadDoc doc, double mag)
        {
	        var svgl = new SvgGroup();
	        foreach (CadElement ce in this.Items)
	        {
		        if (ce is ICadSVG)
		        {
			        svgl.Children.Add(((ICadSVG)ce).makeSvg(layer, doc, mag));
		        }
	        }
	        return svgl;
        }

        /// <summary>
        /// Returns the label, or null when there is no number item.
        /// </summary>
        public CadText getName()
        {
            return (CadText)this.Items?.Where(x => x.tag.Equals(CadDimension.TagNumber))?.FirstOrDefault();
        }
    }
}

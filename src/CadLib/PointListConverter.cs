/*
 * Converts a List<Point> to and from the text "x,y x,y ...", writing numbers in invariant culture
 * so stored files read the same under any locale. CadBuildingSite uses it for its Points
 * attribute, and any other source or target type is passed to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel;
using System.Globalization;

namespace IxbeZo.CadLib
{
    public class PointListConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            else
            {
                return base.CanConvertFrom(context, sourceType);
            }
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Empty tokens left by repeated spaces are dropped, and each remaining token must
                // hold "x,y". For example, "10,20 100,300.5" gives two points. A token without a
                // comma, or with a number that cannot be parsed, throws.
                string[] v = ((string)value).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var p = new List<Point>();
                foreach (string sl in v)
                {
                    string[] vp = sl.Split(',');
                    p.Add(new Point(double.Parse(vp[0], CultureInfo.InvariantCulture), double.Parse(vp[1], CultureInfo.InvariantCulture)));
                }
                return p;
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // An empty list gives "", which parses back to an empty list.
                string svl = "";
                foreach (Point p in (List<Point>)value)
                {
                    svl += (svl.Length > 0 ? " " : "") + p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture); ;
                }
                return svl;
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}

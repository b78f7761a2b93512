/*
 * Static helpers for the WPF views: converting colors between strings, packed 32-bit ARGB values,
 * brushes and grayscale, mapping an integer style code to a font style and weight, checking and
 * opening http/https addresses, locating controls on screen and searching the visual tree, and
 * turning string dictionaries and user-profile paths into savable form and back. GetColor(uint)
 * and GetColorRGB undo each other, as do ToDictionary and ToStringCollection, and
 * ToUserProfilePath4Save and ToUserProfilePath. Apart from the public IsSketchWall flag, which no
 * method here reads, the methods keep no shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxbeZo.Views.Info;
using System.Reflection;
using System.Diagnostics;
using System.Runtime;
using System.Collections.Specialized;

namespace IxbeZo.Utils
{
    public static class CommonUtils
    {
        public static bool IsSketchWall = false;

        /// <summary>
        /// Items already in toList are discarded first, then each source item is added as its own
        /// Clone result cast back to T, in source order.
        /// </summary>
        public static void DeepCopy<T>(ObservableCollection<T> fromList, ObservableCollection<T> toList)
            where T : ICloneable
        {
            toList.Clear();

            foreach (T t in fromList)
            {
                toList.Add((T)t.Clone());
            }
        }

        public static void DeepCopy<T>(ICollection<T> fromList, ICollection<T> toList)
            where T : ICloneable
        {
            toList.Clear();

            foreach (T t in fromList)
            {
                toList.Add((T)t.Clone());
            }
        }

        /// <summary>
        /// A null string and any string ColorConverter cannot parse both give opaque black, so
        /// callers never see an exception from bad color text.
        /// </summary>
        public static Color GetColor(string color)
        {
            if (color == null)
            {
                return Colors.Black;
            }
            ColorConverter converter = new ColorConverter();
            try
            {
                return (Color)converter.ConvertFrom(color);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return Colors.Black;
            }
        }

        /// <summary>
        /// Unpacks the bytes from high to low as A, R, G, B; for example 0xFF102030 gives A=0xFF,
        /// R=0x10, G=0x20, B=0x30.
        /// </summary>
        public static Color GetColor(uint color)
        {
            return Color.FromArgb((byte)((color >> 24) & 0xff), (byte)((color >> 16) & 0xff),
                (byte)((color >> 8) & 0xff), (byte)((color) & 0xff));
        }

        /// <summary>
        /// Packs the channels back in the same A, R, G, B order, so GetColor(GetColorRGB(c))
        /// returns c.
        /// </summary>
        public static uint GetColorRGB(Color color)
        {
            return (uint)color.A << 24 | (uint)color.R << 16 | (uint)color.G << 8 | color.B;
        }

        public static Brush GetBrush(string color)
        {
            return new SolidColorBrush(GetColor(color));
        }

        public static Brush GetBrush(uint color)
        {
            return new SolidColorBrush(GetColor(color));
        }

        public static SolidColorBrush GetSolidColorBrush(uint color)
        {
            return new SolidColorBrush(GetColor(color));
        }

        public static Color GetGrayScaleColor(Color color)
        {
            // The weights 0.3, 0.59 and 0.11 add up to 1, so the sum stays within 0–255; pure red
            // (255,0,0) gives 76.5, which the cast cuts to 76.
            byte value = (byte)(color.R * 0.3 + color.G * 0.59 + color.B * 0.11);
            return Color.FromArgb(color.A, value, value, value);
        }

        public static Brush GetGrayScaleBrush(Brush value)
        {
            // Gradient, image and other non-solid brushes are passed back unchanged rather than
            // converted.
            if (!(value is SolidColorBrush))
            {
                return value;
            }
            return new SolidColorBrush(GetGrayScaleColor(((SolidColorBrush)value).Color));
        }

        public static string GetDataDirectoryPath()
        {
            // Reads the "DataDirectory" slot of the current AppDomain, which is null if nothing
            // has been stored there.
            return (string)AppDomain.CurrentDomain.GetData("DataDirectory");
        }

        public static System.Windows.FontStyle GetFontStyle(int value)
        {
            // Italic and BoldItalic both count as italic; any other value, including integers that
            // are not defined in FontStyleType, falls back to Normal.
            switch ((FontStyleType)value)
            {
                case FontStyleType.Italic:
                case FontStyleType.BoldItalic:
                    {
                        return System.Windows.FontStyles.Italic;
                    }
                default:
                    {
                        return System.Windows.FontStyles.Normal;
                    }
            }
        }

        public static System.Windows.FontWeight GetFontWeight(int value)
        {
            // Mirrors GetFontStyle: Bold and BoldItalic give bold, so BoldItalic yields both
            // italic and bold once the two results are combined.
            switch ((FontStyleType)value)
            {
                case FontStyleType.Bold:
                case FontStyleType.BoldItalic:
                    {
                        return System.Windows.FontWeights.Bold;
                    }
                default:
                    {
                        return System.Windows.FontWeights.Normal;
                    }
            }
        }

        public static bool IsValidUri(string uri)
        {
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                return false;
            }
            Uri tmp;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out tmp))
            {
                return false;
            }
            return (tmp.Scheme == Uri.UriSchemeHttp || tmp.Scheme == Uri.UriSchemeHttps);
        }

        public static bool OpenUri(string uri)
        {
            if (!IsValidUri(uri))
            {
                return false;
            }
            // Hands the validated address to the shell, which opens it with the default handler;
            // invalid input returns false without launching anything.
            System.Diagnostics.Process.Start(uri);
            return true;
        }

        public static Uri GetUri(string id)
        {
            string url = "";
            // Ids that start with a digit get an "id" prefix: "3" becomes "url(#id3)", while "abc"
            // becomes "url(#abc)"; a null id makes Regex.IsMatch throw.
            if (Regex.IsMatch(id, "^[0-9]"))
            {
                url = "url(#id" + id + ")";
            }
            else
            {
                url = "url(#" + id + ")";
            }
            return new Uri(url, UriKind.Relative);
        }

        public static string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            // If the executing assembly lacks the attribute, the cast result is null and the
            // selector is invoked with null.
            T attribute = (T)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));
            return value.Invoke(attribute);
        }

        // Returns the position of the left-upper corner of a control in 
        // respect to the whole screen
        public static Point GetWindowPoint(Control control, Point defaultPoint)
        {
            if (control != null)
            {
                var source = PresentationSource.FromVisual(control);
                if (source == null)
                {
                    return defaultPoint;
                }
                // TransformToDevice holds the display scale, so at 150% M11 is 1.5 and
                // pixelsPerDip is 144; a screen X of 300 pixels then normalizes to 300 × 96 / 144
                // = 200.
                double pixelsPerDip = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                double pixelsPerDip2 = 96.0 * source.CompositionTarget.TransformToDevice.M22;

                // get left-upper point
                var p = control.PointToScreen(new Point(0, 0));

                // normalize 
                return new Point(p.X * 96.0 / pixelsPerDip,
                    p.Y * 96.0 / pixelsPerDip2);
            }
            return defaultPoint;
        }

        public static Point GetRelativePoint(Control control, UIElement container, Point defaultPoint)
        {
            // A control with no presentation source is not connected to a displayed tree, so the
            // translation is skipped and defaultPoint is returned.
            var source = PresentationSource.FromVisual(control);
            if (source != null)
            {
                return control.TranslatePoint(new Point(0, 0), container);
            }
            return defaultPoint;
        }

        public static System.Drawing.PointF ToPointF(Point p)
        {
            return new System.Drawing.PointF((float)p.X, (float)p.Y);
        }

        public static T GetChildOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            // Depth-first: each child is tested and then fully searched before its next sibling,
            // so the first match in that order wins.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        public static T GetVisualChild<T>(DependencyObject parent) where T : System.Windows.Media.Visual
        {
            // Follows only the first child at each level, so a T that sits under a later sibling
            // is not found.
            if (VisualTreeHelper.GetChildrenCount(parent) > 0)
            {
                System.Windows.Media.Visual child = (System.Windows.Media.Visual)VisualTreeHelper.GetChild(parent, 0);
                return (child as T) ?? GetVisualChild<T>(child);
            }
            else
            {
                return null;
            }
        }

        public static bool IsMemoryFail()
        {
            try
            {
                // Checks whether 64 MB could be allocated and releases the reservation at once;
                // only InsufficientMemoryException turns into true.
                using (new MemoryFailPoint(64))
                {
                }
            }
            catch (System.InsufficientMemoryException)
            {
                return true;
            }
            return false;
        }

        public static Dictionary<string, string> ToDictionary(this StringCollection sc)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (sc.Count == 0)
            {
                return result;
            }
            foreach (var line in sc)
            {
                // Splits at the first colon only, so "a:b:c" gives key "a" and value "b:c"; a line
                // with no colon makes tmp[1] throw, and a repeated key makes Add throw.
                string[] tmp = line.Split(new[] { ':' }, 2);
                result.Add(tmp[0], tmp[1]);
            }
            return result;
        }

        public static StringCollection ToStringCollection(this Dictionary<string, string> dic)
        {
            StringCollection sc = new StringCollection();
            foreach (var t in dic)
            {
                // Writes "key:value" lines in the form ToDictionary reads back; a colon inside a
                // key would move the split point on reading.
                sc.Add(t.Key + ":" + t.Value);
            }
            return sc;
        }

        public static string ToUserProfilePath4Save(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string userProfil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The marker is only substituted when the path begins with the profile folder, e.g.
            // "<profile>\Docs\a.txt" becomes "*USERPROFILE*\Docs\a.txt", so stored paths stay
            // valid for another user profile.
            if (value.IndexOf(userProfil) == 0)
            {
                value = value.Replace(userProfil, "*USERPROFILE*");
            }
            return value;
        }

        public static string ToUserProfilePath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string userProfil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Reverses ToUserProfilePath4Save by expanding a leading marker to the current user's
            // profile folder; other paths are returned unchanged.
            if (value.IndexOf("*USERPROFILE*") == 0)
            {
                value = value.Replace("*USERPROFILE*", userProfil);
            }
            return value;
        }
    }
}

/*
 * Places a background sketch image with its top-left corner at location, sized Width x Height and
 * rotated Angle degrees about that corner. The raw file bytes in ImageData are what gets
 * serialized. The decoded ImageSource is built lazily on first use and is cleared whenever
 * ImageData is replaced. Drawing follows the document's sketch switch, a window-level transparency
 * and a white shade overlay, and the gray pass draws nothing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;

namespace IxbeZo.CadLib
{
    /// <summary>
    /// 背景（下書き）の画像. 左上をlocationに置き、Width x Heightの大きさで、左上を中心にAngle度回して表示する
    /// </summary>
    [Serializable]
    public class CadImage : CadElement, ICadDrawable
    {
        [System.Xml.Serialization.XmlIgnore] public Point location { get; set; }
        /// <summary>
        /// Uses the invariant converter so the saved "x,y" text reads back the same under any
        /// culture.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Location")] public string xml_location
        {
            get
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                return tc.ConvertToInvariantString(this.location);
            }
            set
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(Point));
                this.location = (Point)tc.ConvertFromInvariantString(value);
            }
        }
        [System.Xml.Serialization.XmlAttribute] public double Width { get; set; }
        [System.Xml.Serialization.XmlAttribute] public double Height { get; set; }
        //回転角度(度)
        [System.Xml.Serialization.XmlAttribute] public double Angle { get; set; }
        //画像ファイルの中身(図面ファイルにはbase64で書く)
        [System.Xml.Serialization.XmlElement] public byte[] ImageData
        {
            get => imageData;
            set
            {
                imageData = value;
                // Dropping the cached image forces the next getImageSource call to decode the new
                // bytes.
                imageSource = null;
            }
        }
        private byte[] imageData;
        //ImageDataから作った表示用の画像
        [NonSerialized] private ImageSource imageSource;

        public CadImage()
        {
            drawLayer = CadFigure.Layer.Back;
            selectLayer = drawLayer;
        }

        public override CadElement clone()
        {
            // 派生の型(CadSvg)もそのまま複製する
            CadImage c = (CadImage)Activator.CreateInstance(GetType());
            copyTo(c);
            c.location = location;
            c.Width = Width;
            c.Height = Height;
            c.Angle = Angle;
            // The same byte array is handed to the clone, and the setter starts the clone with an
            // empty image cache.
            c.ImageData = ImageData;
            return c;
        }

        //表示する範囲
        public override Geometry getGeometry()
        {
            // The rotation pivot is location, the same as in draw, so the hit area matches the
            // drawn rectangle.
            return new RectangleGeometry(new Rect(location, location + new Vector(Width, Height)), 0, 0,
                new RotateTransform(Angle, location.X, location.Y));
        }

        //移動、回転と拡大縮小
        public override void transform(Matrix mt)
        {
            Point p = location;
            double w = Width, h = Height, a = Angle;
            // The values go through locals because properties cannot be passed by ref.
            CadCom.transformBox(mt, ref p, ref w, ref h, ref a);
            location = p;
            Width = w;
            Height = h;
            Angle = a;
        }

        /// <summary>
        /// 表示用の画像(読めないときは例外)
        /// </summary>
        public ImageSource getImageSource()
        {
            // Decodes at most once per ImageData value; with no data it returns null, and draw
            // then skips the image.
            if (imageSource == null && imageData != null)
            {
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    imageSource = makeImageSource(ms);
                }
            }
            return imageSource;
        }

        //ファイルの中身から画像を作る
        protected virtual ImageSource makeImageSource(Stream stream)
        {
            // OnLoad reads the whole stream during creation, which lets getImageSource dispose the
            // MemoryStream right afterwards.
            return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        /// <summary>
        /// 下絵を表示する設定のとき、透明度(表示の下絵の透明度、10で不透明)と濃淡(設定の下敷きの濃淡、白を重ねる割合の10分の1)を付けて描く
        /// </summary>
        public void draw(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
            // Only an explicit false hides the sketch; a null doc or setting still draws.
            if (doc?.CadSetting?.ShowSketch == false)
            {
                return;
            }
            ImageSource src = getImageSource();
            if (src == null)
            {
                return;
            }
            // Falls back to 10 (opaque) without the main window view model; it is then clamped to
            // 0..10 and divided by 10, e.g. 7 gives opacity 0.7.
            int transparent = (Application.Current?.MainWindow?.DataContext as MainWindowViewModel)?.ImgTransparent ?? 10;
            // Shade is clamped to 0..10; 0 adds no white overlay.
            int shade = Math.Max(0, Math.Min(10, doc?.CadSetting?.SketchShade ?? 0));
            Rect rect = new Rect(location, new Size(Width, Height));
            dc.PushTransform(new RotateTransform(Angle, location.X, location.Y));
            dc.PushOpacity(Math.Max(0, Math.Min(10, transparent)) / 10.0);
            dc.DrawImage(src, rect);
            if (shade > 0)
            {
                // The overlay alpha uses integer math: shade 3 gives 255*3/10 = 76. It is drawn
                // inside the same rotation and opacity as the image.
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb((byte)(255 * shade / 10), 255, 255, 255)), null, rect);
            }
            // The two pops undo the opacity and then the rotation, matching the two pushes above.
            dc.Pop();
            dc.Pop();
        }

        //下絵を表示しないとき(表示する図形で下絵を外したとき)は描かない
        public void drawGray(DrawingContext dc, double mag, CadFigure.Layer layer, CadDoc doc)
        {
        }

        public int getFilterType(CadFigure.Layer layer)
        {
            // Returns the sketch bit whatever layer is asked for.
            return FilterType.Sketch.MaskBit();
        }
    }
}

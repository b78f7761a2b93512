/*
 * Handles the main window's routed commands and its ribbon and backstage buttons for drawing tabs.
 * These cover new, open and recent files, saving with cloud upload, printing, image export, and
 * edits to the current floor's elements. Edit handlers first check that cadView has a loaded Cad,
 * and usually that something is selected. They then build a CadView command object, call invoke(),
 * and finish with CommandDone, which either restarts select mode or redraws and notifies. Print
 * and image output take two calls: the first only opens their backstage tab, and a second call
 * from inside that tab does the work after a plan check. Rendering goes through DrawFigure, which
 * fits the floor's bounds into a target size.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Wpf;
using Xceed.Wpf.Toolkit;
using System.Security.Policy;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Web;
using Fluent;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.CadLib;
using IxbeZo.Messages;
using IxbeZo.Views;
using IxbeZo.ViewModels;
using IxbeZo.Custom;
using IxbeZo.Utils;
using NLog;
using System.Xml.Serialization;
using Microsoft.IdentityModel.Tokens;
using System.Security.RightsManagement;
using WaterTrans.TypeLoader;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxbeZo.Views.Dialog;
using IxbeZo.Views.Info;
using Xceed.Wpf.AvalonDock.Layout;
using MessageBox = System.Windows.MessageBox;

namespace IxbeZo
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {

        /***************************************/
        /*  ショートカットキー */
        /***************************************/

        /// <summary>開く</summary>
        public static readonly ICommand OpenCommand
            = new RoutedCommand("OpenCommand", typeof(MainWindow));
        /// <summary>新規</summary>
        public static readonly ICommand NewCommand
            = new RoutedCommand("NewCommand", typeof(MainWindow));
        /// <summary>上書き保存</summary>
        public static readonly ICommand SaveCommand
            = new RoutedCommand("SaveCommand", typeof(MainWindow));
        /// <summary>印刷</summary>
        public static readonly ICommand PrintCommand
            = new RoutedCommand("PrintCommand", typeof(MainWindow));
        /// <summary>戻る</summary>
        public static readonly ICommand UndoCommand
        = new RoutedCommand("UndoCommand", typeof(MainWindow));
        /// <summary>進む</summary>
        public static readonly ICommand RedoCommand
        = new RoutedCommand("RedoCommand", typeof(MainWindow));
        /// <summary>画像出力</summary>
        public static readonly ICommand ImageOutCommand
        = new RoutedCommand("ImageOutCommand", typeof(MainWindow));
        /// <summary>コピー</summary>
        public static readonly ICommand CopyCommand
        = new RoutedCommand("CopyCommand", typeof(MainWindow));
        /// <summary>全選択</summary>
        public static readonly ICommand AllSelectCommand
        = new RoutedCommand("AllSelectCommand", typeof(MainWindow));
        /// <summary>ペースト</summary>
        public static readonly ICommand PasteCommand
        = new RoutedCommand("PasteCommand", typeof(MainWindow));
        /// <summary>グループ化</summary>
        public static readonly ICommand MakeGroupCommand
        = new RoutedCommand("MakeGroupCommand", typeof(MainWindow));
        /// <summary>グループ解除</summary>
        public static readonly ICommand UnmakeGroupCommand
        = new RoutedCommand("UnmakeGroupCommand", typeof(MainWindow));
        /// <summary>ヘルプ</summary>
        public static readonly ICommand HelpCommand
        = new RoutedCommand("HelpCommand", typeof(MainWindow));

        /// <summary>
        /// Raised from the recent-files list, with the file path to open as its command parameter.
        /// </summary>
        public static readonly ICommand MostRecentlyUsedListSelectedCommand
        = new RoutedCommand("MostRecentlyUsedListSelectedCommand", typeof(MainWindow));

        /// <summary>
        /// Deletes the current selection through a CadView.DeleteCadElement command.
        /// </summary>
        public static readonly ICommand DelCommand
        = new RoutedCommand("DelCommand", typeof(MainWindow));

        /// <summary> I LOVE U Upload</summary>
        public static readonly ICommand IeloveUploadCommand
        = new RoutedCommand("IeloveUploadCommand", typeof(MainWindow));

        /// <summary>
        /// メインウィンドウタブの操作を呼び出すデリゲート
        /// </summary>
        private delegate void callOperation(CadView cv);

        /// <summary>
        /// almevik版の上書き保存。図面を保存してクラウドへアップロードする（引数はバックステージの種類）
        /// </summary>
        public ICommand AlmevikUploadCommand
        {
            get
            {
                // The command is built on first access and kept in almevikUploadCommand, so every
                // binding gets the same instance. Its second constructor argument is null.
                return almevikUploadCommand ?? (almevikUploadCommand = new ViewModelBase.DelegateCommand(AlmevikUpload, null));
            }
        }
        /// <summary>
        /// Backing field for AlmevikUploadCommand; it stays null until the property is first read.
        /// </summary>
        private ICommand almevikUploadCommand;

        /***************************************/
        /*  コマンドの処理 */
        /***************************************/

        /// <summary>
        /// 新規。部屋の塗り方とピッチ（引数の NewFileInputViewModel、無ければ利用者の設定）を契約で確かめて、新しいタブに図面を作る
        /// </summary>
        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With no NewFileInputViewModel parameter, for example from a keyboard shortcut, a
            // default instance is used.
            var input = e.Parameter as NewFileInputViewModel ?? new NewFileInputViewModel();
            var plan = AppStorage.Instance.Plan;
            // Both plan checks must pass. If the gradation check fails, the pitch check is skipped
            // and no tab is created.
            if (!plan.CheckPlan(Data.Plan.CheckType.gradation, input) || !plan.CheckPlan(Data.Plan.CheckType.pitch, input))
            {
                return;
            }
            // FileIndex is a shared counter that is incremented after use. With FileIndex at 3 the
            // tab is titled 図面3 and the next new drawing gets 4.
            var view = NewDocument("図面" + AppStorage.FileIndex++);
            // The style enum is stored in CadSetting as its int value.
            view.Cad.CadSetting.RoomFloorStyle = (int)input.HeyaStyle;
            view.Cad.CadSetting.PitchSize = input.PitchSize;
            // New can be run from the backstage, so the backstage is closed once the tab exists.
            Backstage.IsOpen = false;
        }

        /// <summary>
        /// 開く。図面ファイル（古い形式の図面も）を選んで新しいタブで開く
        /// </summary>
        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "間取り図ファイル (*.mdzx;*.mdz)|*.mdzx;*.mdz|すべてのファイル (*.*)|*.*",
            };
            // ShowDialog returns bool?, and any result other than true (cancel or null) leaves
            // everything unchanged.
            if (dialog.ShowDialog(this) != true) return;
            // Opening goes through dragFile, the same routine used for a dropped file.
            dragFile(dialog.FileName);
            Backstage.IsOpen = false;
        }

        /// <summary>
        /// 最近使ったファイル。選ばれたパス（コマンドの引数）を開く
        /// </summary>
        private void MostRecentlyUsedListSelectedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a string, or a path that no longer exists, does nothing. The
            // backstage stays open and the entry stays in the list.
            if (e.Parameter is string path && File.Exists(path))
            {
                dragFile(path);
                Backstage.IsOpen = false;
            }
        }

        /// <summary>
        /// 開いた・保存したファイルを最近使ったファイルの先頭にする（10件まで）
        /// </summary>
        private void AddRecentFile(string path)
        {
            // The setting is null until a recent file is first saved, so an empty collection is
            // started then.
            var list = Properties.Settings.Default.RecentFiles ?? new System.Collections.Specialized.StringCollection();
            list.Remove(path);
            // Removing and then inserting moves a path already in the list to the front without
            // duplicating it. For example, reopening B in [A, B, C] gives [B, A, C].
            list.Insert(0, path);
            while (list.Count > 10) list.RemoveAt(list.Count - 1);
            // The list is written to user settings at once, so it persists even if the application
            // later fails.
            Properties.Settings.Default.RecentFiles = list;
            Properties.Settings.Default.Save();
            // The view model gets its own List<string> built from the collection for binding.
            ViewModel.RecentFiles = list.Cast<string>().ToList();
        }

        /// <summary>
        /// 上書き保存。バックステージの「名前を付けて保存」から呼ばれたときは保存先を選ぶ
        /// </summary>
        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CadView?.Cad == null) return;
            // Save As applies when the command parameter names the Save tab or when the Save tab
            // is the one currently shown in the backstage. Otherwise this is a plain overwrite.
            bool saveAs = (e.Parameter is BackstageTabType tab && tab == BackstageTabType.Save) || IsBackstageTabOpen(BackstageTabType.Save);
            // almevik版の上書き保存はアップロードのコマンドで行う（バックステージの上書き保存と同じ）
            if (App.almevikMode && !saveAs)
            {
                AlmevikUploadCommand.Execute(BackstageTabType.Resave);
                Backstage.IsOpen = false;
                return;
            }
            // The plan check runs before any file dialog, so a refused save never asks for a
            // location.
            if (!AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.save, ViewModel)) return;
            string path = SaveDocument(saveAs);
            // A null path means the user cancelled the save dialog, so nothing is uploaded.
            if (path == null) return;
            // When no Cloud object is set, the file is only saved locally.
            AppStorage.Instance.Cloud?.UploadFileToCloud(path);
            Backstage.IsOpen = false;
        }

        /// <summary>
        /// almevik版の上書き保存（契約の確認は保存と同じ）
        /// </summary>
        private void AlmevikUpload(object parameter)
        {
            // Performs the same checks and upload as SaveCommand_Executed, with saveAs always
            // false. A dialog still appears when SaveDocument needs a path. The parameter is not
            // read.
            if (CadView?.Cad == null || !AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.save, ViewModel)) return;
            string path = SaveDocument(false);
            if (path == null) return;
            AppStorage.Instance.Cloud?.UploadFileToCloud(path);
        }

        /// <summary>
        /// 表示中の図面を保存する。保存先が無い・古い形式・名前を付けて保存のときは保存先を選ぶ
        /// </summary>
        /// <returns>保存したパス（やめたときはnull）</returns>
        private string SaveDocument(bool saveAs)
        {
            string path = CadView.Cad.SavedFullPath;
            // 古い形式（.mdz）には書けないので、新しい形式で保存先を選ぶ
            if (saveAs || string.IsNullOrEmpty(path) || !string.Equals(Path.GetExtension(path), ".mdzx", StringComparison.OrdinalIgnoreCase))
            {
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "間取り図ファイル (*.mdzx)|*.mdzx",
                    FileName = string.IsNullOrEmpty(path) ? FindDocument(CadView)?.Title : Path.GetFileNameWithoutExtension(path),
                };
                if (dialog.ShowDialog(this) != true) return null;
                path = dialog.FileName;
            }
            // The steps run in a fixed order: write the file, mark the drawing saved, rename the
            // tab to the new file name, and record it in recent files.
            CadView.Save(path);
            CadView.Cad.SetSavedFlag();
            var doc = FindDocument(CadView);
            if (doc != null) doc.Title = Path.GetFileNameWithoutExtension(path);
            AddRecentFile(path);
            return path;
        }

        /// <summary>
        /// 印刷。印刷のタブを開き、タブの中から呼ばれたときは選んだプリンター・向きで図面を印刷する
        /// </summary>
        private void PrintCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a drawing there is nothing to print, and the print tab is not opened.
            if (CadView?.Cad == null) return;
            // プリンターの一覧はタブを開いたときに BackstageTabItem_SelectionChanged が作る
            if (!IsBackstageTabOpen(BackstageTabType.Print))
            {
                OpenBackstageTab(BackstageTabType.Print);
                return;
            }
            // The plan check only runs for the actual print, not when the tab is just being
            // opened.
            if (!AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.print, ViewModel)) return;
            // PrinterComboBox holds PrintQueueModel items; if nothing is selected, or it has no
            // queue, the user is asked to choose a printer.
            var model = PrinterComboBox.SelectedItem as PrintQueueModel;
            if (model?.PrintQueue == null)
            {
                MessageBox.Show("プリンターを選択してください。", "印刷", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The queue's UserPrintTicket gets its orientation from the portrait radio button. Any
            // state other than checked means landscape.
            PrintTicket ticket = model.PrintQueue.UserPrintTicket;
            ticket.PageOrientation = RB_PrintPortrait.IsChecked == true ? PageOrientation.Portrait : PageOrientation.Landscape;
            var dialog = new PrintDialog { PrintQueue = model.PrintQueue, PrintTicket = ticket };
            // The drawing is fitted to the printable area that PrintDialog reports for the chosen
            // queue and ticket.
            var visual = DrawFigure(CadView, new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
            // The tab title becomes the print job description, or an empty string when the view
            // has no tab.
            dialog.PrintVisual(visual, FindDocument(CadView)?.Title ?? "");
            Backstage.IsOpen = false;
        }

        /// <summary>
        /// 画像出力。画像出力のタブを開き、タブの中から呼ばれたときはタブの設定で画像ファイルに書く
        /// </summary>
        private void ImageOutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CadView?.Cad == null) return;
            if (!IsBackstageTabOpen(BackstageTabType.OutputImage))
            {
                OpenBackstageTab(BackstageTabType.OutputImage);
                return;
            }
            if (!AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.imageOut, ViewModel)) return;
            // File format, floor style, checkboxes and effect all come from the image output tab's
            // view model.
            var vm = ImageOutput.ViewModel;
            // The extension is the lower-cased enum name, so PNG gives the filter "PNG
            // (*.png)|*.png".
            var ext = vm.FileFormat.ToString().ToLower();
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = string.Format("{0} (*.{1})|*.{1}", vm.FileFormat, ext),
                FileName = Path.GetFileNameWithoutExtension(FindDocument(CadView)?.Title ?? ""),
            };
            if (dialog.ShowDialog(this) != true) return;

            // 出力の設定を図面の印刷設定にする（アップロードと同じ）
            var setting = SettingsStorage.Instance.UserSettingImage;
            // These CadSetting values are changed on the drawing itself, so they stay set after
            // the export.
            CadSetting cs = CadView.Cad.CadSetting;
            cs.PrintFillStyle = (int)vm.FloorStyle;
            cs.PrintFloorPattern = vm.IsCheckedFloorPattern;
            cs.PrintTatami = vm.IsCheckedTatami;
            // 効果はベクター形式（EMF、SVG）にはかけない（アップロードと同じ）
            ImageEffectType effect = isAffectable(vm.FileFormat) ? vm.EffectType : ImageEffectType.Non;
            cs.PrintEffect = (int)effect;
            // The user image setting is used only when both its width and height are positive.
            // With 1200 × 800 the image is 1200 × 800. If either is 0 or there is no setting, the
            // view's on-screen size is used.
            var size = (setting != null && setting.Size_width > 0 && setting.Size_height > 0) ?
                new Size(setting.Size_width, setting.Size_height) : new Size(CadView.ActualWidth, CadView.ActualHeight);

            WriteImage(CadView, dialog.FileName, vm.FileFormat, size, effect);
            Backstage.IsOpen = false;
        }

        /// <summary>
        /// 表示中の階の図面を画像ファイルに書く（画像出力とアップロード）。床は CadSetting.PrintFillStyle の床の表示で塗り、効果をかける
        /// </summary>
        internal static void WriteImage(CadView view, string path, ImageType format, Size size, ImageEffectType effect)
        {
            // IsImageOutput stays true for the whole write. The finally block clears it even after
            // the SVG early return or an exception.
            view.Cad.IsImageOutput = true;
            try
            {
                // SVG is written as vector elements. Every other format, including EMF, is
                // rendered as a bitmap first.
                if (format == ImageType.SVG)
                {
                    WriteSvg(view, size, path);
                    return;
                }
                WriteBitmap(view, path, format, size, effect);
            }
            finally
            {
                view.Cad.IsImageOutput = false;
            }
        }

        private static void WriteBitmap(CadView view, string path, ImageType format, Size size, ImageEffectType effect)
        {
            // Width and height are truncated to int, and at 96 DPI one unit is one pixel. For
            // example, 1200.7 gives 1200 pixels.
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(DrawFigure(view, size));
            BitmapSource source = bitmap;
            if (effect == ImageEffectType.Grey)
            {
                // The Grey effect converts the rendered image to 8-bit grayscale.
                source = new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 0);
            }
            else if (effect == ImageEffectType.ColorPencil)
            {
                // 線画（床・背景・外構を除いた図）はそのまま残し、残りにコンテの効果をかける
                var lines = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
                lines.Render(DrawFigure(view, size, CadFigure.Layer.Back | CadFigure.Layer.Floor | CadFigure.Layer.Exterior));
                // ColorPencil gets both the full image and the line-only image, and its result
                // replaces the source to be encoded.
                source = new ImageProc().ColorPencil(bitmap, lines);
            }
            BitmapEncoder encoder;
            switch (format)
            {
                case ImageType.BMP:
                case ImageType.EMF:
                    // EMFはこの画像を描いたメタファイルにする（WriteEmf）
                    encoder = new BmpBitmapEncoder();
                    break;
                case ImageType.PNG:
                    encoder = new PngBitmapEncoder();
                    break;
                // The JPEG encoder is used for every format other than BMP, EMF and PNG.
                default:
                    encoder = new JpegBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = new MemoryStream())
            {
                // The whole encoded image is held in memory before anything is written to path.
                encoder.Save(stream);
                if (format == ImageType.EMF)
                {
                    WriteEmf(stream, path);
                }
                else
                {
                    File.WriteAllBytes(path, stream.ToArray());
                }
            }
        }

        /// <summary>
        /// 画像をEMF（画像を一枚描いたメタファイル）に書く
        /// </summary>
        private static void WriteEmf(Stream image, string path)
        {
            // encoder.Save left the stream at its end, so it is rewound before
            // System.Drawing.Bitmap reads it.
            image.Position = 0;
            using (var bmp = new System.Drawing.Bitmap(image))
            using (var screen = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // A screen device context from Graphics.FromHwnd(IntPtr.Zero) serves as the
                // metafile's reference device. It is released right after the Metafile is created
                // and before drawing starts.
                IntPtr hdc = screen.GetHdc();
                // The metafile frame is the bitmap's size in pixels, so the EMF holds one image
                // drawn at full size.
                using (var emf = new System.Drawing.Imaging.Metafile(path, hdc, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.MetafileFrameUnit.Pixel))
                {
                    screen.ReleaseHdc(hdc);
                    using (var g = System.Drawing.Graphics.FromImage(emf))
                    {
                        g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
                    }
                }
            }
        }

        /// <summary>
        /// 表示中の階の図面をSVGに書く（要素とグループの中の要素が作るSVG、ICadSVG）
        /// </summary>
        private static void WriteSvg(CadView view, Size size, string path)
        {
            CadFigure fig = view.Cad.Figure;
            Rect bound = fig.getBound();
            // An empty floor falls back to a box of the output size at the origin, so the division
            // below never uses empty bounds.
            if (bound.IsEmpty) bound = new Rect(size);
            // The output is scaled by the larger bounds-to-size ratio. For example, bounds of 2000
            // × 1000 into 1000 × 800 give max(2, 1.25) = 2. The ViewBox maps those bounds onto the
            // output width and height.
            double mag = Math.Max(bound.Width / size.Width, bound.Height / size.Height);
            var svg = new Svg.SvgDocument
            {
                Width = new Svg.SvgUnit((float)size.Width),
                Height = new Svg.SvgUnit((float)size.Height),
                ViewBox = new Svg.SvgViewBox((float)bound.X, (float)bound.Y, (float)bound.Width, (float)bound.Height),
            };
            // Layers form the outer loop, so SVG elements appear in drawLayers order. An element
            // drawn on several layers is added once per layer. The visibility, layer and view
            // filter tests match DrawFigure.
            foreach (CadFigure.Layer layer in IxbeZo.CadLib.CadView.drawLayers)
            {
                foreach (CadElement ce in fig.items)
                {
                    if (ce.visible && (ce.drawLayer & layer) != 0 && ce is ICadDrawable drawable
                        && (drawable.getFilterType(layer) & view.Filter) != 0)
                    {
                        AddSvg(svg, ce, layer, view.Cad, mag);
                    }
                }
            }
            // The document is written only after every layer has been added.
            svg.Write(path);
        }

        /// <summary>
        /// 要素のSVGを加える。グループ（部屋、グループ）はその中の、レイヤーにある表示する要素を加える（CadBihin.svgSub と同じ）
        /// </summary>
        private static void AddSvg(Svg.SvgElement parent, CadElement ce, CadFigure.Layer layer, CadDoc doc, double mag)
        {
            // ICadSVG is tested first, so an element that makes its own SVG is never expanded as a
            // group. A null result adds nothing.
            if (ce is ICadSVG cadSvg)
            {
                var element = cadSvg.makeSvg(layer, doc, mag);
                if (element != null) parent.Children.Add(element);
            }
            else if (ce is CadGroup group)
            {
                foreach (CadElement c in group.Items)
                {
                    // Group members are checked for visibility and layer before recursion. Nested
                    // groups are expanded the same way.
                    if (c.visible && (c.drawLayer & layer) != 0) AddSvg(parent, c, layer, doc, mag);
                }
            }
        }

        /// <summary>
        /// 表示中の階の図面を、大きさに収まるように白地に描く（印刷・画像出力用。グリッド・選択・操作の表示と skip のレイヤーは描かない）
        /// </summary>
        private static DrawingVisual DrawFigure(CadView view, Size size, CadFigure.Layer skip = CadFigure.Layer.none)
        {
            CadFigure fig = view.Cad.Figure;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // The white background is drawn before the bounds check, so an empty floor still
                // gives a blank white image of the full size.
                dc.DrawRectangle(Brushes.White, null, new Rect(size));
                Rect bound = fig.getBound();
                // Returning inside the using block still closes the DrawingContext, so the
                // white-only visual is complete.
                if (bound.IsEmpty || bound.Width <= 0 || bound.Height <= 0) return visual;
                // A uniform scale keeps the aspect ratio. For example, bounds of 2000 × 1000 into
                // 1000 × 800 give min(0.5, 0.8) = 0.5. The drawing becomes 1000 × 500, centred
                // with 150 units above and below.
                double scale = Math.Min(size.Width / bound.Width, size.Height / bound.Height);
                Matrix mt = Matrix.Identity;
                // The order matters: first move the centre of the bounds to the origin, then
                // scale, then move to the centre of the output.
                mt.Translate(-bound.X - bound.Width / 2, -bound.Y - bound.Height / 2);
                mt.Scale(scale, scale);
                mt.Translate(size.Width / 2, size.Height / 2);
                dc.PushTransform(new MatrixTransform(mt));
                // 表示のフィルタで表示している種類だけ描く
                foreach (CadFigure.Layer layer in IxbeZo.CadLib.CadView.drawLayers.Where(x => (x & skip) == 0))
                {
                    foreach (CadElement ce in fig.items)
                    {
                        if (ce.visible && (ce.drawLayer & layer) != 0 && ce is ICadDrawable drawable
                            && (drawable.getFilterType(layer) & view.Filter) != 0)
                        {
                            // draw gets the reciprocal of the scale, for example 2 when the scale
                            // is 0.5.
                            drawable.draw(dc, 1 / scale, layer, view.Cad);
                        }
                    }
                }
                // Pop matches the PushTransform above.
                dc.Pop();
            }
            return visual;
        }

        /// <summary>元に戻す</summary>
        private void UndoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Undo and redo only need a loaded drawing, not a selection.
            if (cadView?.Cad == null) return;
            cadView.undo();
            CommandDone();
        }

        /// <summary>やり直す</summary>
        private void RedoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (cadView?.Cad == null) return;
            cadView.redo();
            CommandDone();
        }

        /// <summary>
        /// コピー。選択中の要素の複製を図面の順で CadCopyData に入れる（貼り付けは CadPasteCommand）
        /// </summary>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            CadFigure fig = cadView.Cad.Figure;
            // Elements are taken in the figure's item order, not the order they were selected.
            // Each is cloned, and the result replaces any earlier copy.
            CadCopyData = new CadFigure { items = fig.items.Where(x => fig.SelectItems.Contains(x)).Select(x => x.clone()).ToList() };
        }

        /// <summary>
        /// 貼り付け。コピーした要素を１グリッドずらして表示中の階に加え、選択する
        /// </summary>
        private void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste does nothing until something has been copied.
            if (cadView?.Cad == null || CadCopyData == null || CadCopyData.items.Count == 0) return;
            CadSetting setting = cadView.Cad.CadSetting;
            // The paste offset is one grid step: Module divided by GridNumber, with GridNumber
            // below 1 treated as 1. For example, Module 910 and GridNumber 2 move the paste 455
            // right and 455 down.
            double step = setting.Module / Math.Max(1, setting.GridNumber);
            Matrix mt = Matrix.Identity;
            mt.Translate(step, step);
            // The current selection is cleared before the paste command runs on the shown floor
            // with the offset matrix.
            cadView.Cad.Figure.deselect();
            new CadView.CadPasteCommand("貼り付け", cadView.Cad.Figure, mt).invoke();
            CommandDone();
        }

        /// <summary>
        /// すべて選択。選択の操作にして、表示中の階の要素をすべて選ぶ
        /// </summary>
        private void AllSelectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (cadView?.Cad == null) return;
            // When another operation is active, select mode is switched on first and
            // selectCallBack is told about it.
            if (!cadView.isSelectOp())
            {
                cadView.selectOp();
                cadView.selectCallBack?.Invoke();
            }
            Rect bound = cadView.Cad.Figure.getBound();
            // An empty floor has nothing to select, and CommandDone is not called.
            if (bound.IsEmpty) return;
            // The figure's full bounds are used as the selection rectangle, so every element
            // inside it is selected.
            cadView.select_cad(bound, false);
            CommandDone();
        }

        /// <summary>削除。選択中の要素を消す</summary>
        private void DelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            // Delete, group and ungroup each require a selection, then run their command on the
            // shown floor.
            new CadView.DeleteCadElement("削除", cadView.Cad.Figure).invoke();
            CommandDone();
        }

        /// <summary>グループ化</summary>
        private void MakeGroupCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            new CadView.GroupingCommand("グループ化", cadView.Cad.Figure).invoke();
            CommandDone();
        }

        /// <summary>グループ解除</summary>
        private void UnmakeGroupCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            new CadView.UngroupingCommand("グループ解除", cadView.Cad.Figure).invoke();
            CommandDone();
        }

        /// <summary>
        /// ヘルプ。ヘルプのURLは無いので、リボンのヘルプのタブを開く
        /// </summary>
        private void HelpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Help tab is found by its RibbonTabType Tag. Without such a tab, nothing happens.
            var help = MyRibbon.Items.OfType<RibbonTabItem>().FirstOrDefault(x => x.Tag is RibbonTabType type && type == RibbonTabType.Help);
            if (help != null) MyRibbon.SelectedTabItem = help;
        }

        /***************************************/
        /*  ダイアログ */
        /***************************************/

        /// <summary>
        /// 回転。角度を選んで、選択中の要素をその範囲の中心で回す
        /// </summary>
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            var dialog = new RotateSettingDialog { Owner = this };
            // The rotation runs in closeDelegate, after the dialog closes. An angle of 0 is
            // ignored.
            dialog.closeDelegate = d =>
            {
                if (dialog.RotateValue == 0) return;
                Rect bound = cadView.selectedBound();
                // Rotation is about the centre of the selection's bounds. For example, X 100, Y
                // 200, width 400 and height 300 give the centre (300, 350).
                Point center = new Point(bound.X + bound.Width / 2, bound.Y + bound.Height / 2);
                new CadView.RotateCommand("回転", cadView.Cad.Figure, dialog.RotateValue, center).invoke();
                CommandDone();
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// 反転。選択中の要素をその範囲の縦の中心線で左右に反転する
        /// </summary>
        private void ReverseButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            // ReverseCommand is given only the figure, with no dialog or axis argument.
            new CadView.ReverseCommand("反転", cadView.Cad.Figure).invoke();
            CommandDone();
        }

        /// <summary>
        /// 数値移動。方向と量（AmountX・AmountY のどちらか一方）だけ選択中の要素を動かす
        /// </summary>
        private void PointMoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            var dialog = new PointMoveDialog { Owner = this };
            dialog.closeDelegate = d =>
            {
                // X takes priority when choosing the direction. AmountX 15 with AmountY 40 moves
                // Right by 15, ignoring Y. AmountX 0 with AmountY −30 moves Up by 30. When both
                // are 0, Down is picked, but a step of 0 ends without a command.
                Key direction = dialog.AmountX < 0 ? Key.Left : dialog.AmountX > 0 ? Key.Right : dialog.AmountY < 0 ? Key.Up : Key.Down;
                double step = Math.Abs(dialog.AmountX != 0 ? dialog.AmountX : dialog.AmountY);
                if (step == 0) return;
                new CadView.ParallelDisplacementCommand("数値移動", cadView.Cad.Figure, direction, step).invoke();
                CommandDone();
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// 部屋の結合。選択中の部屋を一つにする。元にする部屋は選択中の部屋か、部屋スタイルの部屋名から選ぶ
        /// </summary>
        private void HeyaCombineButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView?.Cad == null) return;
            // Only selected CadRoom elements take part, and fewer than two rooms does nothing.
            var rooms = cadView.Cad.SelectItems.Where(x => x is CadRoom).ToList();
            if (rooms.Count < 2) return;
            // Room names offered for the "all" choice are limited to the user's current room style
            // number.
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;
            var dialog = new HeyaCombineDialog
            {
                Owner = this,
                SelectedList = rooms,
                AllList = SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).ToList(),
            };
            dialog.closeDelegate = d =>
            {
                // A negative SelectedIndex means no room was chosen, so the combine is skipped.
                if (dialog.SelectedIndex < 0) return;
                CadRoom baseRoom;
                if (dialog.KindSelector == HeyaCombineDialog.ListSelector.all)
                {
                    // 部屋スタイルの部屋名にする（名前以外は選択中の最初の部屋から）
                    RoomList room = dialog.AllList[dialog.SelectedIndex];
                    baseRoom = (CadRoom)rooms[0].clone();
                    baseRoom.BaseName = room.Room_name;
                    CadText name = baseRoom.getName();
                    // RichText is cleared so that the new plain Text is what the name shows.
                    name.RichText = null;
                    name.Text = room.Room_name;
                }
                else
                {
                    // Otherwise the chosen room is one of the selected rooms itself, not a clone.
                    baseRoom = (CadRoom)rooms[dialog.SelectedIndex];
                }
                // IsCheckedTateguDelete is passed through to the combine command.
                new CadView.RoomCombineCommand("部屋の結合", cadView.Cad.Figure, cadView, baseRoom, dialog.IsCheckedTateguDelete).invoke();
                CommandDone();
            };
            // SelectedRoomList is called after SelectedList and AllList are set, and before the
            // dialog is shown.
            dialog.SelectedRoomList();
            dialog.ShowDialog();
        }

        /// <summary>
        /// 部屋スタイルの編集。変更があれば部屋の一覧を読み直す
        /// </summary>
        private void HeyaStyleButton_Click(object sender, RoutedEventArgs e)
        {
            int seq = SettingsStorage.Instance.UserSetting.Room_list_seq;
            var styles = SettingsStorage.Instance.UserRoomListName;
            // 部屋の編集は写しに行い、キャンセルで閉じた時に部屋の一覧へ残らないようにする
            var dialog = new HeyaStyleDialog(SettingsStorage.Instance.UserRoomList.Where(x => x.Seq == seq).Select(x => (RoomList)x.Clone()).ToList(), styles, styles.FirstOrDefault(x => x.List_seq == seq))
            {
                Owner = this,
            };
            // The room list is reloaded whenever the dialog closes. The dialog starts on the style
            // whose List_seq matches the current room style number, or on null if none matches.
            dialog.closeDelegate = d => HeyaUserControl.Instance.ReloadHeyaList();
            dialog.ShowDialog();
        }

        /// <summary>
        /// 備品一覧。備品の表示・非表示と追加した備品の削除。OKで閉じたら、読み直した備品で一覧を作り直す
        /// </summary>
        private void showBihinDialog()
        {
            var dialog = new BihinDialog { Owner = this };
            // The lists are rebuilt only when the dialog returns true.
            if (dialog.ShowDialog() != true) return;
            // All four part lists are rebuilt, each with true as the argument.
            BihinUserControl.Instance.SetBihinList(true);
            GaikouUserControl.Instance.SetGaikouList(true);
            HouiUserControl.Instance.SetHouiList(true);
            KaidanUserControl.Instance.SetKaidanList(true);
        }

        /// <summary>
        /// 階の移動。表示中の階の図面全体を、範囲の左上か中央が原点に来るように動かす
        /// </summary>
        private void MoveFloorButton_Click(object sender, RoutedEventArgs e)
        {
            if (cadView?.Cad == null) return;
#pragma warning disable CS0618 // 廃止予定のダイアログ
            var dialog = new MoveFloorDialog { Owner = this };
            dialog.closeDelegate = d =>
            {
                CadFigure fig = cadView.Cad.Figure;
                Rect bound = fig.getBound();
                // An empty floor has no bounds to move.
                if (bound.IsEmpty) return;
                // For example, with X 300, Y −200, width 1000 and height 600, UpperLeft moves by
                // (−300, 200) so the top-left corner lands on the origin. The other choice moves
                // by (−800, −100) so the centre lands on the origin.
                Vector v = dialog.MoveFloorValue == MoveFloorType.UpperLeft ?
                    new Vector(-bound.X, -bound.Y) : new Vector(-(bound.X + bound.Width / 2), -(bound.Y + bound.Height / 2));
                Matrix mt = Matrix.Identity;
                mt.Translate(v.X, v.Y);
                // The translation is applied to every drawable item through allDrawableItems
                // inside a ModifyCadGeometryCommand given fig.items.
                new CadView.ModifyCadGeometryCommand("階の移動", fig, () => CadFigure.allDrawableItems(fig, ce => ce.transform(mt)), fig.items).invoke();
                CommandDone();
            };
#pragma warning restore CS0618
            dialog.ShowDialog();
        }

        /// <summary>
        /// 他の階へコピー。選択中の要素の複製を、メニューのTagの番号の階に加える
        /// </summary>
        private void FloorCopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (cadView?.Cad == null || !cadView.is_selected()) return;
            var item = (Fluent.MenuItem)sender;
            // The menu item's Tag must hold the target floor number as a boxed int.
            int floorSeq = (int)item.Tag;
            CadDoc cad = cadView.Cad;
            CadFigure fig = cad.Figure;
            // The target is the figure whose floorSeq matches the menu number.
            CadFigure target = cad.figures.FirstOrDefault(x => x.floorSeq == floorSeq);
            if (target == null)
            {
                // その階の図面がまだ無ければ、メニューの階の名前の図面にする（無ければ作る）
                target = cad.figures[cad.getFigure(item.Header as string)];
                // The figure found or created by the menu header's name takes on this floor
                // number.
                target.floorSeq = floorSeq;
                // プランで使えない階は押せないようにする
                AppStorage.Instance.Plan?.SetPlanValue(cadView);
                // The floor buttons are rebuilt so the new floor appears.
                cadView.makeFloorButtons();
            }
            // Copying to the floor already shown does nothing.
            if (target == fig) return;
            // The clones are made now, in item order, and the lambda adds them to the target
            // figure when the command runs.
            var copies = fig.items.Where(x => fig.SelectItems.Contains(x)).Select(x => x.clone()).ToList();
            new CadView.InputActionCommand("他の階へコピー", target, () => copies.ForEach(x => target.Add(x))).invoke();
            CommandDone();
        }

        /// <summary>プロキシの設定</summary>
        private void ProxySettingButton_Click(object sender, RoutedEventArgs e)
        {
            new ProxyInfoDialog { Owner = this }.ShowDialog();
        }

        /// <summary>オープンソースのライセンス</summary>
        private void OpenSourceLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            new OpenSourceLicenseDialog { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 備品の取り込み。備品パック（.fig とShift_JISのCSVのzip）を選んで備品に加える
        /// </summary>
        private void ImportBihinZipButton_Click(object sender, RoutedEventArgs e)
        {
            // The plan check runs before the file dialog.
            if (!AppStorage.Instance.Plan.CheckPlan(Data.Plan.CheckType.bihin, ViewModel)) return;
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "備品パック (*.zip)|*.zip" };
            if (dialog.ShowDialog(this) != true) return;
            // The lists are reloaded only when importBihinZip reports success.
            if (importBihinZip(dialog.FileName))
            {
                // The user part list is read again from the user database before the controls
                // rebuild from it.
                SettingsStorage.Instance.UserBihinList = DBAccess.SelectBihinList(DBAccess.GetUserConnectionString());
                // 取り込んだ部品は備品・外構・方位・階段のどの一覧にも入りうる
                BihinUserControl.Instance.SetBihinList(true);
                GaikouUserControl.Instance.SetGaikouList(true);
                HouiUserControl.Instance.SetHouiList(true);
                KaidanUserControl.Instance.SetKaidanList(true);
            }
        }

        /***************************************/
        /*  共通 */
        /***************************************/

        /// <summary>
        /// 図面を変えたコマンドの後に描き直して、状態の変化を知らせる。選択の操作はやり直して、頂点のハンドルを今の選択に合わせる
        /// </summary>
        private void CommandDone()
        {
            // In select mode, restarting selectOp is the whole update, and redraw and
            // changeStateCallback are skipped. In any other mode, the view is redrawn and
            // changeStateCallback is raised.
            if (cadView.isSelectOp())
            {
                cadView.selectOp();
                return;
            }
            cadView.redraw();
            cadView.changeStateCallback?.Invoke();
        }

        /// <summary>
        /// ビューを表示しているドキュメント（タブ）
        /// </summary>
        private LayoutDocument FindDocument(CadView view)
        {
            // Returns null when no tab in DocumentPane holds this view.
            return DocumentPane.Children.FirstOrDefault(x => x.Content == view);
        }

        /// <summary>
        /// バックステージが開いていて、その種類のタブを表示しているか
        /// </summary>
        private bool IsBackstageTabOpen(BackstageTabType type)
        {
            // True only when the backstage is open and the selected tab item carries a
            // BackstageTabType Tag equal to type.
            return Backstage.IsOpen && BackstageTabControl.SelectedItem is BackstageTabItem item && item.Tag is BackstageTabType tab && tab == type;
        }

        /// <summary>
        /// ファイルでバックステージを開いた時は情報のタブから始める（上書き保存・終了のタブをもう一度選べるように）
        /// </summary>
        private void FileButton_Click(object sender, RoutedEventArgs e)
        {
            if (Backstage.IsOpen) BackstageTabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// バックステージを開いて、その種類のタブを表示する
        /// </summary>
        private void OpenBackstageTab(BackstageTabType type)
        {
            Backstage.IsOpen = true;
            // If no tab has that Tag, SelectedItem becomes null while the backstage stays open.
            BackstageTabControl.SelectedItem = BackstageTabControl.Items.OfType<BackstageTabItem>().FirstOrDefault(x => x.Tag is BackstageTabType tab && tab == type);
        }
    }
}

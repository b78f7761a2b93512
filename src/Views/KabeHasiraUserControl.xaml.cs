/*
 * Runs one shared wall-and-pillar settings panel. Radio buttons pick a wall shape or a pillar
 * kind, a color picker and a thickness combo set wall attributes, and a small canvas shows a
 * sample of the current choice. Type, color and thickness changes write into ViewModel and then
 * call Preview, which rebuilds the sample from ViewModel.InputType, ComboBackground and
 * PanelWidth. While creating, a type change raises the static selectChanged event. After
 * SetSelectData or SetSelectHasiraData loads an existing wall or pillar, SelectMode is set and
 * changes go to ViewModel.dataChanged instead, with InvokeDataChanged held false while the loaded
 * values are applied.
 */
using IxbeZo.CadLib;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using Line = System.Windows.Shapes.Line;
using System.Windows.Documents;
using IxbeZo.Data.Storage;

namespace IxbeZo.Views
{
    public partial class KabeHasiraUserControl : UserControl
    {
        public string Title { get; set; }
        public bool SelectMode { get; set; }
        /// <summary>
        /// Gates dataChanged in InputRadio_Click and ColorPicker_ChangeColor. SetSelectData and
        /// SetSelectHasiraData set it false while applying the selected part and set it back to
        /// true on each of their return paths.
        /// </summary>
        private bool InvokeDataChanged { get; set; }

        public delegate void formSelectHandler(object sender, KabeHasiraInputType inputType);
        /// <summary>
        /// Static, so subscribers hear type changes without holding a reference to the control. It
        /// is raised only outside SelectMode, with the clicked radio as sender.
        /// </summary>
        public static event formSelectHandler selectChanged;

        /// <summary>
        /// Preview width in pixels. It starts at 205 and is replaced by ActualWidth on each
        /// non-zero resize, and every shape in Preview is laid out relative to it.
        /// </summary>
        private double PanelWidth = 205;

        /// <summary>
        /// Holds four wall radios and six pillar radios. InputRadio_Click and the GetInputRadio
        /// lookups both read each radio's Tag as a KabeHasiraInputType, so every Tag must hold a
        /// value of that enum.
        /// </summary>
        private RadioButton[] InputRadioKabe;
        private RadioButton[] InputRadioHasira;

        /// <summary>
        /// Built when the type is first used. The constructor is private, so Instance is the only
        /// way to reach the control.
        /// </summary>
        private static KabeHasiraUserControl instance = new KabeHasiraUserControl();

        private KabeHasiraUserControl()
        {
            this.InitializeComponent();

            this.ColorPicker.closeDelegate = new Dialog.ColorPicker.ColorPickerControlView.CloseDelegate(ColorPicker_Closing);
            this.ColorPicker.changeColorDelegate = new Dialog.ColorPicker.ColorPickerControlView.ChangeColorDelegate(ColorPicker_ChangeColor);

            // Removing the handler before adding it keeps it attached exactly once.
            this.KabeSizesCombo.SelectionChanged -= new SelectionChangedEventHandler(KabeSizesCombo_SelectionChanged);
            this.KabeSizesCombo.SelectionChanged += new SelectionChangedEventHandler(KabeSizesCombo_SelectionChanged);

            this.Title = "壁・柱";

            InputRadioKabe = new RadioButton[] { Radio1, Radio2, Radio3, Radio4 };
            InputRadioHasira = new RadioButton[] { RadioHashira, RadioPorch, RadioYuka, RadioKuda, RadioKaidan, RadioToushi };
            this.InvokeDataChanged = true;

            // Draws the sample for whatever InputType the ViewModel starts with.
            Preview();
        }

        public static KabeHasiraUserControl Instance
        {
            get { return KabeHasiraUserControl.instance; }
        }

        /// <summary>
        /// 初期表示時の表示器の表示
        /// </summary>
        public void SetInitView()
        {
            // Makes all five panels visible, whereas the select methods collapse the panels that
            // do not apply.
            this.SPaInputKabeHashira.Visibility = Visibility.Visible;
            this.SPaKabeColor.Visibility = Visibility.Visible;
            this.SPaKabeatsu.Visibility = Visibility.Visible;
            this.SPaModifyType.Visibility = Visibility.Visible;
            this.SPaBihinHashira.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 入力表示器の活性・非活性
        /// </summary>
        /// <param name="isEnabled">壁入力表示器の活性・非活性</param>
        /// <param name="isEnabledHasira">柱入力表示器の活性・非活性</param>
        public void SetInputEnabled(bool isEnabled, bool isEnabledHasira)
        {
            // Wall and pillar radios are enabled separately: SetSelectData disables both groups,
            // and SetSelectHasiraData disables only the wall group.
            foreach(RadioButton radio in InputRadioKabe)
            {
                radio.IsEnabled = isEnabled;
            }
            foreach(RadioButton radio in InputRadioHasira)
            {
                radio.IsEnabled = isEnabledHasira;
            }
        }

        private void InputRadio_Click(object sender, RoutedEventArgs e)
        {   
            // The Tag is converted to int and cast back to the enum, so a Tag holding KabeRect
            // sets InputType to KabeRect.
            int tag = Convert.ToInt32((sender as RadioButton).Tag);
            this.ViewModel.InputType = (KabeHasiraInputType)tag;

            // Any type change resets the selection to RadioTandoku.
            this.RadioTandoku.IsChecked = true;

            // Outside select mode InvokeDataChanged is not checked, so selectChanged fires on
            // every click.
            if (this.SelectMode) {
                // 変更した部材の編集画面に変更を通知
                if (this.InvokeDataChanged) {
                    this.ViewModel.dataChanged?.Invoke(this.ViewModel);
                }
            } else {
                // 部材作成画面に変更を通知
                selectChanged?.Invoke(sender, this.ViewModel.InputType);
            }

            // Color and thickness apply only to walls, so both panels are disabled when a pillar
            // type is chosen.
            if (this.ViewModel.IsKabe()) {
                this.SPaKabeColor.IsEnabled = true;
                this.SPaKabeatsu.IsEnabled = true;
            } else {
                this.SPaKabeColor.IsEnabled = false;
                this.SPaKabeatsu.IsEnabled = false;
            }

            Preview();
        }

        private void ColorPicker_Closing(object sender)
        {
            if (this.ComboBoxColor.IsDropDownOpen)
            {
                this.ComboBoxColor.IsDropDownOpen = false;
            }
        }

        private void ColorPicker_ChangeColor(object sender)
        {
            Dialog.ColorPicker.ColorPickerControlView picker = sender as Dialog.ColorPicker.ColorPickerControlView;
            // The sender is cast to the picker, and its current color becomes ComboBackground, the
            // fill Preview uses.
            this.ViewModel.ComboBackground = picker.CurrentColor.Color;

            // Unlike InputRadio_Click, nothing is raised outside select mode.
            if (this.SelectMode && this.InvokeDataChanged)
            {
                this.ViewModel.dataChanged?.Invoke(this.ViewModel);
            }

            Preview();
        }

        /// <summary>
        /// 選択した部材データをコントロールに反映
        /// </summary>
        public void SetSelectData(CadDraws cl)
        {
            this.SelectMode = true;
            this.InvokeDataChanged = false;

            // Every input radio is disabled, so a wall's shape cannot be switched while it is
            // being edited.
            this.SetInputEnabled(false, false);

            // The ViewModel holds either a wall or a pillar, and the other reference is cleared.
            this.ViewModel.CadDraws = cl;
            this.ViewModel.CadBihin = null;

            // 壁の入力部材を設定
            this.ViewModel.InputType = GetKabeInputType(cl.geo);

            // 部材から壁の属性値を取得して設定
            List<CadDrawAttr> attr = cl.getAttr(CadFigure.Layer.Wall);
            // Color and pen size come from the first wall-layer attribute, so the wall needs at
            // least one.
            this.ViewModel.ComboBackground = attr[0].color;
            this.ViewModel.ComboThickness = attr[0].PenSize;

            // When no radio matches, the radios are left unchanged, but the panels and preview are
            // still updated below.
            RadioButton radio = GetInputRadioKabe(this.ViewModel.InputType);
            if (radio != null)
            {
                radio.PerformClick();
                radio.IsChecked = true;
            }

            this.SPaInputKabeHashira.Visibility = Visibility.Visible;
            this.SPaKabeColor.Visibility = Visibility.Visible;
            this.SPaKabeatsu.Visibility = Visibility.Visible;
            // Wall editing shows the shape, color and thickness panels and hides the modify-type
            // and pillar panels.
            this.SPaModifyType.Visibility = Visibility.Collapsed;
            this.SPaBihinHashira.Visibility = Visibility.Collapsed;

            this.InvokeDataChanged = true;

            Preview();
        }

        /// <summary>
        /// 選択した柱データをコントロールに反映
        /// </summary>
        public void SetSelectHasiraData(CadBihin cb)
        {
            this.SelectMode = true;
            this.InvokeDataChanged = false;

            // Wall radios stay disabled while pillar radios are enabled, so the pillar kind can
            // change within the limits set below.
            this.SetInputEnabled(false, true);

            this.ViewModel.CadBihin = cb;
            this.ViewModel.CadDraws = null;

            // 柱の入力部材を設定
            KabeHasiraInputType type = GetHasiraInputType(cb);
            // An unknown tag leaves InputType, the panels and the preview unchanged, and
            // InvokeDataChanged is restored before the early return.
            if (type != KabeHasiraInputType.None)
            {
                this.ViewModel.InputType = type;
            }
            else
            {
                this.InvokeDataChanged = true;
                return;
            }

            RadioButton radio = GetInputRadioHasira(this.ViewModel.InputType);
            if (radio != null)
            {
                radio.PerformClick();
                radio.IsChecked = true;
            }
            else
            {
                this.InvokeDataChanged = true;
                return;
            }

            // A plain pillar cannot switch to another kind, and the other kinds cannot become a
            // plain pillar. For example, a HasiraPorch selection disables RadioHashira, while a
            // Hasira selection disables the other five. The None test never holds here, because
            // None has already returned.
            if (this.ViewModel.InputType != KabeHasiraInputType.Hasira && this.ViewModel.InputType != KabeHasiraInputType.None)
            {
                this.RadioHashira.IsEnabled = false;
            }
            else
            {
                this.RadioPorch.IsEnabled = false;
                this.RadioYuka.IsEnabled = false;
                this.RadioKuda.IsEnabled = false;
                this.RadioKaidan.IsEnabled = false;
                this.RadioToushi.IsEnabled = false;
            }

            // Only the pillar panel stays visible.
            this.SPaInputKabeHashira.Visibility = Visibility.Collapsed;
            this.SPaKabeColor.Visibility = Visibility.Collapsed;
            this.SPaKabeatsu.Visibility = Visibility.Collapsed;
            this.SPaModifyType.Visibility = Visibility.Collapsed;
            this.SPaBihinHashira.Visibility = Visibility.Visible;

            this.InvokeDataChanged = true;

            Preview();
        }

        #region 壁入力表示器のセッタ・ゲッタ
        /// <summary>
        /// 図形から壁入力表示器の入力タイプを取得
        /// </summary>
        /// <param name="geo">図形情報</param>
        private KabeHasiraInputType GetKabeInputType(CadGeometry geo)
        {
            // A closed outline with exactly four GeomPoint entries is tested for an axis-aligned
            // rectangle. A point counts when exactly two entries share its X and exactly two share
            // its Y, compared for exact equality. For (0,0),(10,0),(10,5),(0,5) every point
            // counts, so i is 4 and the result is KabeRect. For (0,5),(5,0),(10,5),(5,10), X=0
            // occurs once, so the result is KabePoly.
            if (geo.loop)
            {
                if (geo.Points.Count(x => x is GeomPoint) == 4)
                {
                    int i = 0;
                    foreach (var geomPoint in geo.Points)
                    {
                        if (geo.Points.Count(x => x.Point.X.CompareTo(geomPoint.Point.X) == 0) == 2 &&
                            geo.Points.Count(x => x.Point.Y.CompareTo(geomPoint.Point.Y) == 0) == 2)
                        {
                            i++;
                        }
                    }
                    if (i == 4)
                    {
                        return KabeHasiraInputType.KabeRect;
                    }
                    else
                    {
                        return KabeHasiraInputType.KabePoly;
                    }
                }
                else if (geo.Points.Count(x => x is GeomArc) > 0)
                {
                    return KabeHasiraInputType.KabeArc;
                }
                return KabeHasiraInputType.KabePoly;
            }
            else
            {
                // Open geometry is an arc wall if it has any GeomArc, otherwise a straight line
                // wall.
                if (geo.Points.Count(x => x is GeomArc) > 0)
                {
                    return KabeHasiraInputType.KabeArc;
                }
                return KabeHasiraInputType.KabeLine;
            }
        }

        /// <summary>
        /// 柱入力表示器の入力タイプを取得
        /// </summary>
        /// <param name="cb">部材情報</param>
        private KabeHasiraInputType GetHasiraInputType(CadBihin cb)
        {
            // Tags are matched case-sensitively. Any other tag, including null, gives None, which
            // SetSelectHasiraData treats as unsupported.
            switch (cb.tag)
            {
                case "Hasira":
                    {
                        return KabeHasiraInputType.Hasira;
                    }
                case "HasiraPorch":
                    {

                        return (KabeHasiraInputType.HasiraPorch);
                    }
                case "HasiraFloor":
                    {

                        return (KabeHasiraInputType.HasiraFloor);
                    }
                case "HasiraPipe":
                    {
                        return (KabeHasiraInputType.HasiraPipe);
                    }
                case "HasiraKaidan":
                    {

                        return (KabeHasiraInputType.HasiraKaidan);
                    }
                case "HasiraTousi":
                    {

                        return (KabeHasiraInputType.HasiraTousi);
                    }
            }
            return KabeHasiraInputType.None;
        }

        /// <summary>
        /// 壁入力表示器の入力タイプに対応するラジオボタンを取得
        /// </summary>
        private RadioButton GetInputRadioKabe(KabeHasiraInputType type)
        {
            // FirstOrDefault returns null when no radio carries this type, and both callers check
            // for that.
            return InputRadioKabe.Where(x => (KabeHasiraInputType)x.Tag == type).FirstOrDefault();
        }

        /// <summary>
        /// 柱入力表示器の入力タイプに対応するラジオボタンを取得
        /// </summary>
        private RadioButton GetInputRadioHasira(KabeHasiraInputType type)
        {
            return InputRadioHasira.Where(x => (KabeHasiraInputType)x.Tag == type).FirstOrDefault();
        }
        #endregion

        #region プレビュー
        /// <summary>
        /// プレビュー
        /// </summary>
        private void Preview()
        {
            if (CanvasPreview == null)
                return;

            // Each call rebuilds the sample from scratch: old children are removed, and one fresh
            // canvas or BihinView is added at the end.
            CanvasPreview.Children.Clear();

            Canvas canvas = new Canvas();
            // The stroke width is used only by the line sample.
            double thickness = 10;

            switch (this.ViewModel.InputType)
            {
                case KabeHasiraInputType.KabeLine:
                    // Draws a horizontal line across the middle with 30 px margins, running from
                    // x=30 to x=175 at the default width of 205.
                    Line line = new Line() // 壁
                    {
                        X1 = 30,          //始点X
                        Y1 = CanvasPreview.Height/2,   //始点Y
                        X2 = PanelWidth-30,   //終点X
                        Y2 = CanvasPreview.Height/2, //終点Y
                        StrokeThickness = thickness, //太さ
                        Stroke = new SolidColorBrush(ViewModel.ComboBackground),//色
                        SnapsToDevicePixels = true,
                    };
                    canvas.Children.Add(line);
                    break;
                case KabeHasiraInputType.KabeRect:
                    // Uses half the panel width and half the canvas height, centered. At width 205
                    // the rectangle is 102.5 wide and starts at x=51.25, and its top sits a
                    // quarter of the canvas height down.
                    Rectangle rect = new Rectangle()  //壁
                    {
                         Width = PanelWidth / 2,    //幅
                         Height = CanvasPreview.Height / 2,    //高さ
                         Fill = new SolidColorBrush(ViewModel.ComboBackground),   //色
                         SnapsToDevicePixels = true,
                    };
                    Canvas.SetLeft(rect, (PanelWidth - PanelWidth / 2) / 2);
                    Canvas.SetTop(rect, (CanvasPreview.Height - CanvasPreview.Height / 2) / 2);
                    canvas.Children.Add(rect);
                    break;
                case KabeHasiraInputType.KabePoly:
                    // The four corners close back to the start, with the top-left at x=30 and the
                    // bottom-left at x=0. The slanted left edge marks the shape as
                    // non-rectangular, and it gets the same offsets as the rectangle.
                    PointCollection points = new PointCollection();
                    points.Add(new Point(30, 0));
                    points.Add(new Point(PanelWidth / 2, 0));
                    points.Add(new Point(PanelWidth / 2, CanvasPreview.Height / 2));
                    points.Add(new Point(0, CanvasPreview.Height / 2));
                    PolyLineSegment poly = new PolyLineSegment()
                    {
                        Points = points
                    };
                    PathFigure figure = new PathFigure()
                    {
                        StartPoint = new Point(30, 0),
                        IsClosed = true
                    };
                    figure.Segments.Add(poly);
                    PathGeometry geometry = new PathGeometry();
                    geometry.Figures.Add(figure);

                    Path path = new Path()
                    {
                        Data = geometry,
                        Fill = new SolidColorBrush(ViewModel.ComboBackground),   //色
                        SnapsToDevicePixels = true,
                    };
                    Canvas.SetLeft(path, (PanelWidth - PanelWidth / 2)/ 2);
                    Canvas.SetTop(path, (CanvasPreview.Height - CanvasPreview.Height / 2)/ 2);
                    canvas.Children.Add(path);
                    break;
                case KabeHasiraInputType.KabeArc:
                    // A 130-wide path is filled from a large clockwise arc between (0, H/2) and
                    // (120, H/2). At the default width of 205 it is placed at left (205-130)/2+5 =
                    // 42.5.
                    Path arc = new Path()
                    {
                        Width = 130,
                        Height = CanvasPreview.Height / 2 + 15,
                        SnapsToDevicePixels = true,
                    };
                    ArcSegment arcSegment = new ArcSegment()
                    {
                        IsLargeArc = true,
                        Size = new Size(30, 30),
                        Point = new Point(120, CanvasPreview.Height/2),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    PathFigure arcFigure = new PathFigure()
                    {
                        StartPoint = new Point(0, CanvasPreview.Height/2)
                    };
                    arcFigure.Segments.Add(arcSegment);

                    PathGeometry arcGeometry = new PathGeometry();
                    arcGeometry.Figures.Add(arcFigure);

                    arc.Data = arcGeometry;
                    arc.Fill = new SolidColorBrush(ViewModel.ComboBackground);
                    double left = (PanelWidth - arc.Width) / 2 + 5;
                    double top = (CanvasPreview.Height - arc.Height) / 2 + 5;

                    Canvas.SetLeft(arc, left);
                    Canvas.SetTop(arc, top);
                    canvas.Children.Add(arc);
                    break;
                // None leaves the fresh canvas empty, so the preview is only cleared.
                case KabeHasiraInputType.None:
                    break;
                // Every pillar type replaces the canvas with a BihinView, 100 high and as wide as
                // the panel, drawn from the path CadBihin gives for that type.
                default:    // 柱系
                    BihinView bihin = new BihinView()
                    {
                        Height = 100,
                        Width = PanelWidth,
                    };
                    bihin.showBihin(true, CadBihin.GetHasiraPath(ViewModel.InputType));
                    canvas = bihin;
                    break;
            }
            
            CanvasPreview.Children.Add(canvas);
        }
        #endregion

        private void KabeSizesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This handler does not check InvokeDataChanged. While creating, the size is saved as
            // the default wall size only when RadioHeyaKabe is checked, and RadioHeyaKabe_Checked
            // reads that value back. Otherwise only the preview is redrawn.
            if (this.SelectMode)
            {
                this.ViewModel.dataChanged?.Invoke(this.ViewModel);
            }
            else if(this.RadioHeyaKabe.IsChecked.Value)
            {
                AppStorage.Instance.CadSetting.KabeSize = this.ViewModel.ComboThickness;
                this.ViewModel.dataChanged?.Invoke(this.ViewModel);
            }

            Preview();
        }

        /// <summary>
        /// 表示をリサイズ
        /// </summary>
        private void KabeHasiraUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A zero ActualWidth is ignored, so PanelWidth keeps its last usable value.
            if (this.ActualWidth > 0)
            {
                PanelWidth = this.ActualWidth;
                Preview();
            }
        }

        /// <summary>
        /// ラジオボタンチェック時に壁厚を設定
        /// </summary>
        private void RadioHeyaKabe_Checked(object sender, RoutedEventArgs e)
        {
            // Restores the wall size last saved by KabeSizesCombo_SelectionChanged.
            this.ViewModel.ComboThickness = AppStorage.Instance.CadSetting.KabeSize;
        }
    }
}

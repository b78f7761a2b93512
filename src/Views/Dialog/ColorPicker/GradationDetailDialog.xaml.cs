/*
 * Runs a window for choosing a two-stop gradient: its style, two colors with offsets, and an
 * opacity. One constructor starts from a single color (white second stop, offsets 0 and 1,
 * diagonal style, opacity 1); the other restores earlier stops, style and opacity. Both fill the
 * nested view model first and then call Initialize, which sets the DataContext, fills the opacity
 * choices and attaches the handlers. OK and Cancel report the choice through DialogResultEvent
 * with GradationDialogEventArgs; these handlers do not close the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxbeZo.Views.Info;

namespace IxbeZo.Views.Dialog.ColorPicker
{
    /// <summary>
    /// On Cancel only DialogResult is set; the stops stay null and Opacity stays 0.
    /// </summary>
    public class GradationDialogEventArgs : EventArgs
    {
        public DialogResult DialogResult { get; set; }
        public GradationStyleType GrdStyle { get; set; }
        public GradientStop FirstGrdStop { get; set; }
        public GradientStop SecondGrdStop { get; set; }
        public double Opacity { get; set; }
    }
    /// <summary>
    /// GradationDetailDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class GradationDetailDialog : Window
    {
        /// <summary>
        /// One view model per window; Initialize makes it the DataContext.
        /// </summary>
        GradationDetailDialogViewModel VModel = new GradationDetailDialogViewModel();

        public GradationDetailDialog(Color receiveColor)
        {
            InitializeComponent();

            VModel.FirstColor = receiveColor;
            VModel.SecondColor = Colors.White;
            VModel.FirstOffset = 0;
            VModel.SecondOffset = 1;
            VModel.GrdStyle = GradationStyleType.Diagonal;
            VModel.GrdOpacity = 1;
            // The SelectionChanged handler is attached later in Initialize, so this assignment
            // does not overwrite GrdOpacity.
            ComboBoxOpacity.SelectedIndex = 0;

            Initialize();
        }

        public GradationDetailDialog(GradientStop first, GradientStop second, GradationStyleType type, double opcity)
        {
            InitializeComponent();

            VModel.FirstColor = first.Color;
            VModel.FirstOffset = first.Offset;
            VModel.SecondColor = second.Color;
            VModel.SecondOffset = second.Offset;
            VModel.GrdStyle = type;

            // Checks the radio button that matches the restored style. A value outside these five
            // cases leaves none of them checked.
            switch (type)
            {
                case GradationStyleType.Diagonal:
                    Diagonal.IsChecked = true;
                    break;
                case GradationStyleType.Horizontal:
                    Horizontal.IsChecked = true;
                    break;
                case GradationStyleType.Vertical:
                    Vertical.IsChecked = true;
                    break;
                case GradationStyleType.Radial:
                    Radial.IsChecked = true;
                    break;
                case GradationStyleType.LeftTop:
                    LeftTop.IsChecked = true;
                    break;
            }

            VModel.GrdOpacity = opcity;
            // Turns opacity into a list index, e.g. 0.7 gives (1.09 - 0.7) * 10 = 3.9, so index 3;
            // 1.0 gives index 0. The extra 0.09 absorbs rounding: without it, 0.9 gives 0.999...,
            // which truncates to 0 instead of 1.
            ComboBoxOpacity.SelectedIndex = (int)((1.09 - opcity) * 10);

            Initialize();
        }

        public void Initialize()
        {
            this.DataContext = VModel;
            // Ten choices, keyed 0 to 90 in steps of 10, with opacities falling from 1 to 0.1. The
            // SelectionChanged handler unboxes SelectedValue as a double.
            VModel.ComboOpacityValue = new Dictionary<int, double>()
            {
                {0,1},{10,0.9},{20,0.8},{30,0.7},{40,0.6},{50,0.5},{60,0.4},{70,0.3},{80,0.2},{90,0.1}
            };

            // Handlers are attached in code on each call, so calling Initialize twice would run
            // each handler twice.
            Horizontal.Click += GrdStyleButton_Click;
            Vertical.Click += GrdStyleButton_Click;
            Diagonal.Click += GrdStyleButton_Click;
            LeftTop.Click += GrdStyleButton_Click;
            Radial.Click += GrdStyleButton_Click;
            ComboBoxOpacity.SelectionChanged += ComboBoxOpacity_SelectionChanged;
            ButtonOK.Click += OK_Click;
            ButtonCancel.Click += Cancel_Click;
        }

        /// <summary>
        /// Records which of the two thumbs was focused last, matched by control name; any other
        /// name is ignored.
        /// </summary>
        private void Thumb_GotFocus(object sender, RoutedEventArgs e)
        {
            switch ((sender as System.Windows.Controls.Primitives.Thumb).Name)
            {
                case "Thumb1":
                    VModel.IsLastSelectedFirst = true;
                    break;
                case "Thumb2":
                    VModel.IsLastSelectedFirst = false;
                    break;
                default:
                    break;
            }
        }

        private void GrdStyleButton_Click(object sender, RoutedEventArgs e)
        {
            // Picks the style by the sender's control name, so these strings must match the radio
            // buttons' names.
            switch ((sender as RadioButton).Name)
            {
                case "Horizontal":
                    VModel.GrdStyle = GradationStyleType.Horizontal;
                    break;
                case "Vertical":
                    VModel.GrdStyle = GradationStyleType.Vertical;
                    break;
                case "Diagonal":
                    VModel.GrdStyle = GradationStyleType.Diagonal;
                    break;
                case "LeftTop":
                    VModel.GrdStyle = GradationStyleType.LeftTop;
                    break;
                case "Radial":
                    VModel.GrdStyle = GradationStyleType.Radial;
                    break;
                default:
                    break;
            }
        }

        private void ComboBoxOpacity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;

            // The unboxing cast throws if SelectedValue is null or not a double.
            VModel.GrdOpacity = (double)cb.SelectedValue;
        }

        /// <summary>
        /// Subscribers receive the arguments typed as EventArgs and must cast them to
        /// GradationDialogEventArgs.
        /// </summary>
        public event EventHandler DialogResultEvent;

        private void OnDialogResultEvent(GradationDialogEventArgs e)
        {
            // With no subscribers, the result is silently dropped.
            if (DialogResultEvent != null)
                DialogResultEvent(this, e);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            GradationDialogEventArgs dailogEventArg = new GradationDialogEventArgs();

            dailogEventArg.DialogResult = IxbeZo.Views.Dialog.ColorPicker.DialogResult.OK;
            // Each read of FirstGrdStop and SecondGrdStop builds a new stop from the current color
            // and offset.
            dailogEventArg.FirstGrdStop = VModel.FirstGrdStop;
            dailogEventArg.SecondGrdStop = VModel.SecondGrdStop;
            dailogEventArg.GrdStyle = VModel.GrdStyle;
            dailogEventArg.Opacity = VModel.GrdOpacity;
            OnDialogResultEvent(dailogEventArg);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            GradationDialogEventArgs dailogEventArg = new GradationDialogEventArgs();
            // Only the result is set; the other fields keep their defaults.
            dailogEventArg.DialogResult = IxbeZo.Views.Dialog.ColorPicker.DialogResult.Cancel;
            OnDialogResultEvent(dailogEventArg);
        }

        #region WPF-MVVM

        #region 基底クラス
        /// <summary>
        /// A nested base class used by the view model below. It raises PropertyChanged only when a
        /// handler is attached.
        /// </summary>
        public class ViewModelBase : INotifyPropertyChanged
        {
            /// <summary>
            /// INotifyPropertyChangedインターフェースメンバです。
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// このインスタンス上で PropertyChanged イベントを発生させます。
            /// </summary>
            protected virtual void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region ViewModel

        public class GradationDetailDialogViewModel : ViewModelBase
        {
            private Color firstColor;
            private Color secondColor;
            /// <summary>
            /// An auto-property used as the private backing store for IsLastSelectedFirst.
            /// </summary>
            private bool isLastSelectedFirst { get; set; }
            /// <summary>
            /// A static field, so every instance of this view model shares one style. A new dialog
            /// overwrites the last one's style, and the value carries over between dialogs.
            /// </summary>
            public static GradationStyleType grdStyle;
            private double grdOpacity;
            private double firstOffset;
            private double secondOffset;

            public Color FirstColor
            {
                get { return firstColor; }
                set
                {
                    firstColor = value;
                    RaisePropertyChanged("FirstColor");
                }
            }

            public Color SecondColor
            {
                get { return secondColor; }
                set
                {
                    secondColor = value;
                    RaisePropertyChanged("SecondColor");
                }
            }

            public bool IsLastSelectedFirst
            {
                get { return isLastSelectedFirst; }
                set
                {
                    isLastSelectedFirst = value;
                    RaisePropertyChanged("IsLastSelectedFirst");
                }
            }
            public GradationStyleType GrdStyle
            {
                get { return grdStyle; }
                set
                {
                    grdStyle = value;
                    RaisePropertyChanged("GrdStyle");
                }
            }
            public double GrdOpacity
            {
                get { return grdOpacity; }
                set
                {
                    grdOpacity = value;
                    RaisePropertyChanged("GrdOpacity");
                }
            }
            public double FirstOffset
            {
                get { return firstOffset; }
                set
                {
                    firstOffset = value;
                    RaisePropertyChanged("FirstOffset");
                }
            }
            public double SecondOffset
            {
                get { return secondOffset; }
                set
                {
                    secondOffset = value;
                    RaisePropertyChanged("SecondOffset");
                }
            }
            /// <summary>
            /// A new GradientStop on every read; changing the returned object does not change this
            /// view model.
            /// </summary>
            public GradientStop FirstGrdStop
            {
                get
                {
                    return new GradientStop(firstColor, firstOffset);
                }
            }
            public GradientStop SecondGrdStop
            {
                get
                {
                    return new GradientStop(secondColor, secondOffset);
                }
            }

            /// <summary>
            /// Filled in Initialize; its setter raises no change notification.
            /// </summary>
            public Dictionary<int, double> ComboOpacityValue { get; set; }
        }
        #endregion

        #endregion
    }
}

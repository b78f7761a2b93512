// Stand-in for the Xceed WPF Toolkit (no registry serves it): IntegerUpDown and WatermarkTextBox, both on the WPF TextBox.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// 整数の入力欄。打ち込んだ整数を Value にし（空欄は null）、上下キーとマウスホイールで 1 ずつ増減する。
    /// Value は Minimum と Maximum の間に収める。
    /// </summary>
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerUpDown)d).ShowValue(), CoerceValue));

        /// <summary>
        /// Minimum and Maximum default to null in this stub, so Value has no bounds until they are
        /// set; the toolkit's IntegerUpDown defaults them to int.MinValue and int.MaxValue.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(int?), typeof(IntegerUpDown),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(int?), typeof(IntegerUpDown),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int? Minimum
        {
            get { return (int?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int? Maximum
        {
            get { return (int?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (IntegerUpDown)d;
            var v = (int?)value;
            if (v == null) return null;
            if (box.Minimum != null && v < box.Minimum) return box.Minimum;
            if (box.Maximum != null && v > box.Maximum) return box.Maximum;
            return v;
        }

        private void ShowValue()
        {
            var text = this.Value?.ToString() ?? "";
            if (this.Text != text) this.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrEmpty(this.Text)) SetCurrentValue(ValueProperty, null);
            else if (int.TryParse(this.Text, out int v)) SetCurrentValue(ValueProperty, v);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c) && c != '-') e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (this.IsKeyboardFocusWithin)
            {
                Step(e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// This stub always steps by 1 and has no spinner buttons; the toolkit's IntegerUpDown has
        /// an Increment property and up and down buttons.
        /// </summary>
        private void Step(int delta)
        {
            SetCurrentValue(ValueProperty, (this.Value ?? this.Minimum ?? 0) + delta);
        }
    }

    /// <summary>
    /// 空欄でフォーカスが無い間、Watermark を薄く表示するテキストボックス。
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(nameof(Watermark), typeof(object), typeof(WatermarkTextBox),
            new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowWatermark();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            ShowWatermark();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (this.Watermark != null && string.IsNullOrEmpty(this.Text) && !this.IsKeyboardFocused)
            {
                // This stub shows the watermark by replacing Background with a brush, so a
                // Background set on the box is lost; the toolkit draws the watermark in its
                // control template.
                var label = new ContentControl { Content = this.Watermark, Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) };
                this.Background = new VisualBrush(label) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }
    }
}

// Stand-in for the Fluent.Ribbon library (no registry serves it): only the ribbon types and members IxbeZo uses, each on its WPF counterpart.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Fluent
{
    /// <summary>
    /// リボン部品の大きさ。この代替では表示は変わらず、値を保持するだけ。
    /// </summary>
    public enum RibbonControlSize
    {
        Large, Middle, Small
    }

    /// <summary>
    /// リボンを載せるウィンドウ。
    /// </summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>
    /// リボン本体。タブ（RibbonTabItem）を並べる TabControl。
    /// </summary>
    public class Ribbon : TabControl
    {
        /// <summary>
        /// 選択タブが変わったとき（中の ComboBox などの SelectionChanged は含まない）。
        /// </summary>
        public event SelectionChangedEventHandler SelectedTabChanged;

        public RibbonTabItem SelectedTabItem
        {
            get { return this.SelectedItem as RibbonTabItem; }
            set { this.SelectedItem = value; }
        }

        public int SelectedTabIndex
        {
            get { return this.SelectedIndex; }
            set { this.SelectedIndex = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            this.SelectedTabChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// リボンのタブ。子要素の RibbonGroupBox を Groups に持ち、横に並べて表示する。
    /// </summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        public ObservableCollection<RibbonGroupBox> Groups { get; } = new ObservableCollection<RibbonGroupBox>();

        public RibbonTabItem()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            this.Content = panel;
            // Groups are laid out in one horizontal StackPanel that is rebuilt from scratch on
            // every collection change. Groups never shrink or collapse when space runs short,
            // unlike the Fluent.Ribbon tab, which reduces group sizes as the window narrows.
            this.Groups.CollectionChanged += (s, e) =>
            {
                panel.Children.Clear();
                foreach (var group in this.Groups) panel.Children.Add(group);
            };
        }
    }

    /// <summary>
    /// リボンのグループ。部品（Items）を横に並べ、下に Header を表示する（Themes/Generic.xaml）。
    /// </summary>
    public class RibbonGroupBox : HeaderedItemsControl
    {
        static RibbonGroupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonGroupBox), new FrameworkPropertyMetadata(typeof(RibbonGroupBox)));
        }
    }

    /// <summary>
    /// ファイルメニュー画面。IsOpen の間だけ表示する。置き場所（ウィンドウ全体に重ねる等）は使う側の XAML が決める。
    /// </summary>
    public class Backstage : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Backstage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Backstage)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Backstage()
        {
            this.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// ファイルメニュー画面の項目一覧。項目を左に並べる TabControl。
    /// </summary>
    public class BackstageTabControl : TabControl
    {
        public BackstageTabControl()
        {
            this.TabStripPlacement = Dock.Left;
        }
    }

    /// <summary>
    /// ファイルメニュー画面の項目。
    /// </summary>
    public class BackstageTabItem : TabItem
    {
    }

    /// <summary>
    /// リボンのボタン。Header を WPF の Content として表示する。
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        public object Header { get { return this.Content; } set { this.Content = value; } }

        /// <summary>大きさの指定（"Large, Middle, Small" など）。表示は変わらない。</summary>
        public string SizeDefinition { get; set; }
    }

    /// <summary>
    /// リボンのトグルボタン。GroupName が同じボタンは一つだけがオンになり、オンのボタンを押してもオフにはならない。
    /// </summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        private static readonly Dictionary<string, List<WeakReference<ToggleButton>>> groups = new Dictionary<string, List<WeakReference<ToggleButton>>>();

        private string groupName;

        public object Header { get { return this.Content; } set { this.Content = value; } }

        /// <summary>大きさの指定（"Large, Middle, Small" など）。表示は変わらない。</summary>
        public string SizeDefinition { get; set; }

        public string GroupName
        {
            get { return this.groupName; }
            set
            {
                if (this.groupName != null) groups[this.groupName].RemoveAll(r => !r.TryGetTarget(out var b) || b == this);
                this.groupName = value;
                if (value == null) return;
                if (!groups.TryGetValue(value, out var list)) groups[value] = list = new List<WeakReference<ToggleButton>>();
                list.RemoveAll(r => !r.TryGetTarget(out _));
                list.Add(new WeakReference<ToggleButton>(this));
            }
        }

        protected override void OnToggle()
        {
            if (this.groupName != null && this.IsChecked == true) return;
            base.OnToggle();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (this.groupName == null) return;
            foreach (var r in groups[this.groupName].ToArray())
            {
                if (r.TryGetTarget(out var other) && other != this) other.IsChecked = false;
            }
        }
    }

    /// <summary>
    /// リボンのラジオボタン。
    /// </summary>
    public class RadioButton : System.Windows.Controls.RadioButton
    {
        public object Header { get { return this.Content; } set { this.Content = value; } }
    }

    /// <summary>
    /// リボンのチェックボックス。
    /// </summary>
    public class CheckBox : System.Windows.Controls.CheckBox
    {
        public object Header { get { return this.Content; } set { this.Content = value; } }
    }

    /// <summary>
    /// リボンのコンボボックス。
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }

    /// <summary>
    /// リボンのメニュー項目（DropDownButton の中など）。
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    /// <summary>
    /// リボンの区切り線。
    /// </summary>
    public class Separator : System.Windows.Controls.Separator
    {
    }

    /// <summary>
    /// 押すと Items をポップアップで開くボタン（Themes/Generic.xaml）。中の MenuItem を押すと閉じる。
    /// </summary>
    public class DropDownButton : HeaderedItemsControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(DropDownButton));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
            {
                var button = (DropDownButton)d;
                if ((bool)e.NewValue) button.DropDownOpened?.Invoke(button, EventArgs.Empty);
            }));

        /// <summary>
        /// ポップアップが開いたとき。
        /// </summary>
        public event EventHandler DropDownOpened;

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        public DropDownButton()
        {
            this.AddHandler(System.Windows.Controls.MenuItem.ClickEvent, new RoutedEventHandler((s, e) => this.IsDropDownOpen = false));
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>大きさ。表示は変わらない。</summary>
        public RibbonControlSize Size { get; set; }

        /// <summary>大きさの指定（"Large, Middle, Small" など）。表示は変わらない。</summary>
        public string SizeDefinition { get; set; }
    }

    /// <summary>
    /// 見出し付きの数値入力。テキストと増減ボタンで Value を変える（Themes/Generic.xaml）。増減幅は SmallChange。
    /// </summary>
    [TemplatePart(Name = "PART_ButtonUp", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_ButtonDown", Type = typeof(ButtonBase))]
    public class Spinner : RangeBase
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(Spinner));

        static Spinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Spinner), new FrameworkPropertyMetadata(typeof(Spinner)));
            MaximumProperty.OverrideMetadata(typeof(Spinner), new FrameworkPropertyMetadata(double.MaxValue));
            SmallChangeProperty.OverrideMetadata(typeof(Spinner), new FrameworkPropertyMetadata(1.0));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each click steps Value by SmallChange inherited from RangeBase, whereas the
            // Fluent.Ribbon Spinner steps by its own Increment property and is not a RangeBase.
            if (GetTemplateChild("PART_ButtonUp") is ButtonBase up) up.Click += (s, e) => this.Value += this.SmallChange;
            if (GetTemplateChild("PART_ButtonDown") is ButtonBase down) down.Click += (s, e) => this.Value -= this.SmallChange;
        }
    }
}

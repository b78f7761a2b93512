// Stand-in for Xceed AvalonDock's layout model (no registry serves it): the layout tree DockingManager shows, without dragging or floating.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// レイアウトの要素。
    /// </summary>
    public interface ILayoutElement
    {
    }

    /// <summary>
    /// 子要素を持つレイアウトの要素。
    /// </summary>
    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
    }

    /// <summary>
    /// LayoutPanel に並べられる要素。DockWidth / DockHeight はパネル内での幅・高さ（既定は残りを等分）。
    /// </summary>
    public abstract class LayoutElement : DependencyObject, ILayoutElement
    {
        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);

        public GridLength DockHeight { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    /// <summary>
    /// 子要素を Children に持つ要素。
    /// </summary>
    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : ILayoutElement
    {
        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        IEnumerable<ILayoutElement> ILayoutContainer.Children => this.Children.Cast<ILayoutElement>();
    }

    /// <summary>
    /// レイアウトの根。RootPanel を一つ持つ。
    /// </summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot : ILayoutContainer
    {
        public LayoutPanel RootPanel { get; set; }

        public IEnumerable<ILayoutElement> Children
        {
            // Only RootPanel is yielded, whereas AvalonDock's LayoutRoot also yields its side
            // panels, so Descendents in this stub reaches only what lies under RootPanel.
            get { if (this.RootPanel != null) yield return this.RootPanel; }
        }
    }

    /// <summary>
    /// 子要素を Orientation の向きに並べ、間に境界（GridSplitter）を置く。
    /// </summary>
    public class LayoutPanel : LayoutGroup<LayoutElement>
    {
        public Orientation Orientation { get; set; }
    }

    /// <summary>
    /// 文書（LayoutDocument）をタブで切り替えるペイン。
    /// </summary>
    public class LayoutDocumentPane : LayoutGroup<LayoutDocument>
    {
        public static readonly DependencyProperty SelectedContentIndexProperty = DependencyProperty.Register(nameof(SelectedContentIndex), typeof(int), typeof(LayoutDocumentPane), new PropertyMetadata(-1));

        public int SelectedContentIndex
        {
            get { return (int)GetValue(SelectedContentIndexProperty); }
            set { SetValue(SelectedContentIndexProperty, value); }
        }

        /// <summary>
        /// 選択中の文書（無ければ null）。
        /// </summary>
        public LayoutContent SelectedContent => this.SelectedContentIndex >= 0 && this.SelectedContentIndex < this.Children.Count ? this.Children[this.SelectedContentIndex] : null;
    }

    /// <summary>
    /// ツールパネル（LayoutAnchorable）をタブで切り替えるペイン。
    /// </summary>
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
    {
    }

    /// <summary>
    /// ペインに載る内容。Title をタブに、Content を本体に表示する。
    /// </summary>
    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutContent));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(LayoutContent));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// 閉じてよいか。この代替のタブには閉じるボタンが無く、値を保持するだけ。
        /// </summary>
        public bool CanClose { get; set; } = true;
    }

    /// <summary>
    /// 文書。
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
    }

    /// <summary>
    /// ツールパネル。
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
    }

    public static class Extensions
    {
        /// <summary>
        /// 子孫の要素をすべて（深さ優先で）返す。
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            if (!(element is ILayoutContainer container)) yield break;
            foreach (var child in container.Children)
            {
                yield return child;
                foreach (var d in child.Descendents()) yield return d;
            }
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// 名前空間の宣言用（IxbeZo の using が参照する）。レイアウトの保存・復元はこの代替には無い。
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for Xceed AvalonDock's DockingManager (no registry serves it): shows the Layout tree as grids with splitters and tab controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Layout（LayoutRoot）を画面にする。LayoutPanel は境界付きの Grid、ペインは TabControl（ツールパネルはタブが下）になる。
    /// レイアウトは Layout を設定した時点の形で組み立て、ペインの子の増減はタブに反映する。
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot layout;

        public LayoutRoot Layout
        {
            get { return this.layout; }
            set
            {
                this.layout = value;
                this.Content = value?.RootPanel == null ? null : Build(value.RootPanel);
            }
        }

        private static UIElement Build(LayoutElement element)
        {
            switch (element)
            {
                case LayoutPanel panel: return BuildPanel(panel);
                case LayoutDocumentPane documents:
                    var tabs = BuildTabs(documents.Children, Dock.Top);
                    tabs.SetBinding(Selector.SelectedIndexProperty, new Binding(nameof(LayoutDocumentPane.SelectedContentIndex)) { Source = documents, Mode = BindingMode.TwoWay });
                    return tabs;
                // No selection binding is made here, because this stub's LayoutAnchorablePane has
                // no SelectedContentIndex, unlike AvalonDock's anchorable pane, which has one.
                case LayoutAnchorablePane anchorables: return BuildTabs(anchorables.Children, Dock.Bottom);
                default: return null;
            }
        }

        private static Grid BuildPanel(LayoutPanel panel)
        {
            var grid = new Grid();
            bool horizontal = panel.Orientation == Orientation.Horizontal;
            for (int i = 0; i < panel.Children.Count; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
                    if (horizontal) splitter.Width = 4; else splitter.Height = 4;
                    AddCell(grid, splitter, horizontal, GridLength.Auto);
                }
                var child = panel.Children[i];
                AddCell(grid, Build(child), horizontal, horizontal ? child.DockWidth : child.DockHeight);
            }
            return grid;
        }

        private static void AddCell(Grid grid, UIElement view, bool horizontal, GridLength size)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(view, grid.RowDefinitions.Count - 1);
            }
            grid.Children.Add(view);
        }

        private static TabControl BuildTabs(System.Collections.IEnumerable contents, Dock placement)
        {
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutContent.Title)));
            var body = new FrameworkElementFactory(typeof(ContentPresenter));
            body.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(LayoutContent.Content)));
            return new TabControl
            {
                TabStripPlacement = placement,
                ItemsSource = contents,
                ItemTemplate = new DataTemplate { VisualTree = header },
                ContentTemplate = new DataTemplate { VisualTree = body },
            };
        }
    }
}

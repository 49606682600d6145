/*
 * Stand-in for AvalonDock's layout tree: the root holds one panel, a panel holds panes and other
 * panels, and the panes hold their documents or anchorables. Each class only keeps what it is
 * given.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// What a LayoutPanel can hold: panes and other panels.
    /// </summary>
    public interface ILayoutPanelElement
    {
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    [ContentProperty("Children")]
    public class LayoutPanel : ILayoutPanelElement
    {
        public Orientation Orientation { get; set; }

        public ObservableCollection<ILayoutPanelElement> Children { get; } = new ObservableCollection<ILayoutPanelElement>();

        public LayoutPanel()
        {
        }

        public LayoutPanel(ILayoutPanelElement firstChild)
        {
            Children.Add(firstChild);
        }
    }

    [ContentProperty("Children")]
    public class LayoutDocumentPane : ILayoutPanelElement
    {
        public ObservableCollection<LayoutContent> Children { get; } = new ObservableCollection<LayoutContent>();

        public LayoutDocumentPane()
        {
        }

        public LayoutDocumentPane(LayoutContent firstChild)
        {
            Children.Add(firstChild);
        }
    }

    [ContentProperty("Children")]
    public class LayoutAnchorablePane : ILayoutPanelElement
    {
        public ObservableCollection<LayoutAnchorable> Children { get; } = new ObservableCollection<LayoutAnchorable>();
    }
}

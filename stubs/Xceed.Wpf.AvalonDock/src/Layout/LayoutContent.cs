/*
 * Stand-in for AvalonDock's layout contents: a document or an anchorable holds its Content, its
 * title and the sizes and permissions it is given.
 */
namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent
    {
        public object Content { get; set; }

        public string Title { get; set; }

        public double FloatingWidth { get; set; }

        public double FloatingHeight { get; set; }

        public bool CanClose { get; set; } = true;

        public bool CanFloat { get; set; } = true;
    }

    public class LayoutDocument : LayoutContent
    {
        public string Description { get; set; }
    }

    public class LayoutAnchorable : LayoutContent
    {
        public double AutoHideMinWidth { get; set; }

        public bool CanHide { get; set; } = true;

        public bool CanAutoHide { get; set; } = true;
    }
}

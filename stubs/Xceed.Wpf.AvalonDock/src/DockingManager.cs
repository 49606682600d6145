/*
 * Stand-in for AvalonDock's DockingManager: a control that shows the layout it is given. A panel
 * lays its children side by side along its Orientation; a document or anchorable pane shows its
 * contents as tabs, each headed by the content's Title, its body the content's Content shown through
 * LayoutItemTemplate where that is set, else as it is. What is added to a pane later appears, and a
 * Layout set in code is shown in place of the one before. Nothing floats, hides, closes or drags.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        private LayoutRoot _layout;
        private UIElement _shownLayout;

        /// <summary>
        /// Shown once the control is initialized, so a layout given in XAML is shown with the
        /// LayoutItemTemplate given beside it, in whichever order.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                _layout = value;
                if (IsInitialized) ShowLayout();
            }
        }

        /// <summary>
        /// The template for the Content of each document and anchorable.
        /// </summary>
        public DataTemplate LayoutItemTemplate { get; set; }

        protected override int VisualChildrenCount
        {
            get { return _shownLayout == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _shownLayout;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ShowLayout();
        }

        /// <summary>
        /// Puts the elements of the current layout in place of those shown; Control measures and
        /// arranges its one visual child.
        /// </summary>
        private void ShowLayout()
        {
            RemoveVisualChild(_shownLayout);
            _shownLayout = Layout == null || Layout.RootPanel == null ? null : Show(Layout.RootPanel);
            AddVisualChild(_shownLayout);
            InvalidateMeasure();
        }

        /// <summary>
        /// A panel as a one-row (or one-column) grid of its children; a pane as tabs bound to its
        /// Children, which the TabControl follows as they change.
        /// </summary>
        private UIElement Show(ILayoutPanelElement element)
        {
            var panel = element as LayoutPanel;
            if (panel != null)
            {
                var grid = new UniformGrid();
                if (panel.Orientation == Orientation.Horizontal) grid.Rows = 1;
                else grid.Columns = 1;
                foreach (var child in panel.Children)
                    grid.Children.Add(Show(child));
                return grid;
            }

            var body = new FrameworkElementFactory(typeof(ContentPresenter));
            body.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            body.SetValue(ContentPresenter.ContentTemplateProperty, LayoutItemTemplate);
            var documentPane = element as LayoutDocumentPane;
            return new TabControl
            {
                ItemsSource = documentPane != null ? (IEnumerable)documentPane.Children : ((LayoutAnchorablePane)element).Children,
                DisplayMemberPath = "Title",
                ContentTemplate = new DataTemplate { VisualTree = body }
            };
        }
    }
}

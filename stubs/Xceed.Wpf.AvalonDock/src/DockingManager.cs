/*
 * Stand-in for AvalonDock's DockingManager: a control that holds the layout it is given and the
 * template its items' content is shown with. It arranges nothing itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        public LayoutRoot Layout { get; set; }

        /// <summary>
        /// The template for the Content of each document and anchorable.
        /// </summary>
        public DataTemplate LayoutItemTemplate { get; set; }
    }
}

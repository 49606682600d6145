/*
 * Picks the header template for each tab: the WPF new-item placeholder gets NewButtonTemplate, so
 * it shows as a new-tab button, and every other item gets ItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelmeNo.Common.Utilities
{
    public class TabControlHeaderDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate NewButtonTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return (item == CollectionView.NewItemPlaceholder) 
                ? NewButtonTemplate 
                : ItemTemplate;
        }
    }
}

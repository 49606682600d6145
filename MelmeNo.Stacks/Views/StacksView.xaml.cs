/*
 * Code-behind for the list of collections that only loads its markup.
 */
using System.Windows.Controls;

namespace MelmeNo.Stacks.Views
{
    public partial class StacksView : UserControl
    {
        public StacksView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the collection view that only loads its markup.
 */
using System.Windows.Controls;

namespace MelmeNo.Stacks.Views
{
    public partial class StackView : UserControl
    {
        public StackView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for one section of a collection that only loads its markup.
 */
using System.Windows.Controls;

namespace MelmeNo.Stacks.Views
{
    public partial class SubStackView : UserControl
    {
        public SubStackView()
        {
            InitializeComponent();
        }
    }
}

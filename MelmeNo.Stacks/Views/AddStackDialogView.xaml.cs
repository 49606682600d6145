/*
 * Code-behind for the dialog that adds a collection that only loads its markup.
 */
using System.Windows.Controls;

namespace MelmeNo.Stacks.Views
{
    public partial class AddStackDialogView : StackPanel
    {
        public AddStackDialogView()
        {
            InitializeComponent();
        }
    }
}

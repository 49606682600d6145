/*
 * Code-behind for the dialog that generates a collection that only loads its markup.
 */
using System.Windows.Controls;

namespace MelmeNo.Stacks.Views
{
    public partial class GenerateStackDialogView : StackPanel
    {
        public GenerateStackDialogView()
        {
            InitializeComponent();
        }
    }
}

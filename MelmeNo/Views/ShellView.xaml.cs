/*
 * Code-behind of the shell window; InitializeComponent loads its XAML.
 */
namespace MelmeNo.Views
{
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}

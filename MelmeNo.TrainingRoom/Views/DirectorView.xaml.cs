/*
 * Code-behind for the director panel, a UserControl whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for DirectorView.xaml
    /// </summary>
    public partial class DirectorView : UserControl
    {
        public DirectorView()
        {
            InitializeComponent();
        }
    }
}

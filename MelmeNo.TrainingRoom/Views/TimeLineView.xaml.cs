/*
 * Code-behind for a timeline; its XAML holds the Enabled switch, the add and save buttons and
 * the list of items.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for TimeLineView.xaml
    /// </summary>
    public partial class TimeLineView : DockPanel
    {
        public TimeLineView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the automatic reversal panel; the constructor only loads its XAML, a
 * DockPanel of the reversal settings, the toggle and the timeline.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for AutoReversalView.xaml
    /// </summary>
    public partial class AutoReversalView : DockPanel
    {
        public AutoReversalView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the combo trainer panel; its XAML holds a playback button, a repeat toggle and a
 * docking manager.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for ComboTrainerView.xaml
    /// </summary>
    public partial class ComboTrainerView : DockPanel
    {
        public ComboTrainerView()
        {
            InitializeComponent();
        }
    }
}

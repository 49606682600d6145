/*
 * Code-behind for the hit box viewer panel; its XAML holds the inject button, the Active
 * switch, one switch per overlay and the speed.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for HitBoxViewerView.xaml
    /// </summary>
    public partial class HitBoxViewerView : StackPanel
    {
        public HitBoxViewerView()
        {
            InitializeComponent();
        }
    }
}

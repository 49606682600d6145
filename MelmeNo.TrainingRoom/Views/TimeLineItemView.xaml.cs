/*
 * Code-behind for one timeline item; its XAML holds the direction, the six buttons, the cue
 * switch, the wait frames, the description and the remove button, highlighted while active.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for TimeLineItemView.xaml
    /// </summary>
    public partial class TimeLineItemView : StackPanel
    {
        public TimeLineItemView()
        {
            InitializeComponent();
        }
    }
}

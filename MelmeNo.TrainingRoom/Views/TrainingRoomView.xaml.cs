/*
 * Code-behind for the training room; its XAML holds the docking manager with the GamesPane
 * document pane and the PluginsPane anchorable pane that TrainingRoomViewModel fills.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for TrainingRoomView.xaml
    /// </summary>
    public partial class TrainingRoomView : UserControl
    {
        public TrainingRoomView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the game view; its XAML creates the Resolutions combo box and the GameHost
 * Windows Forms host.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for GameView.xaml
    /// </summary>
    public partial class GameView : DockPanel
    {
        public GameView()
        {
            InitializeComponent();
        }
    }
}

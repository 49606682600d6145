/*
 * Code-behind for the save dialog; its XAML holds the description, notation, file and author
 * fields with the browse, save and cancel buttons.
 */
using System.Windows.Controls;

namespace MelmeNo.TrainingRoom.Views
{
    /// <summary>
    /// Interaction logic for SaveTimeLineDialogView.xaml
    /// </summary>
    public partial class SaveTimeLineDialogView : StackPanel
    {
        public SaveTimeLineDialogView()
        {
            InitializeComponent();
        }
    }
}

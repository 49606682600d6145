/*
 * The main window: the training room and the stacks as tabs.
 */
using Caliburn.Micro;
using MelmeNo.Stacks.ViewModels;
using MelmeNo.TrainingRoom.ViewModels;

namespace MelmeNo.ViewModels
{
    /// <summary>
    /// The tabs are the items, and one of them is active at a time.
    /// </summary>
    public class ShellViewModel : Conductor<IScreen>.Collection.OneActive
    {
        public ShellViewModel(IWindowManager windowManager, IEventAggregator events)
        {
            DisplayName = "MelmeNo";
            // Both tabs get the shell's window manager and event aggregator.
            Items.Add(new TrainingRoomViewModel(windowManager, events) { DisplayName = "Training Room" });
            Items.Add(new StacksViewModel(windowManager, events) { DisplayName = "Stacks" });
            // The Training Room tab opens first.
            ActivateItem(Items[0]);
        }
    }
}

/*
 * Base of the four plugins docked beside the game: each gets the one GameViewModel that the
 * training room shares between them.
 */
using Caliburn.Micro;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public abstract class PluginViewModel : Screen
    {
        public GameViewModel GameViewModel { get; private set; }

        protected PluginViewModel(IEventAggregator events, GameViewModel gameViewModel)
        {
            GameViewModel = gameViewModel;
        }
    }
}

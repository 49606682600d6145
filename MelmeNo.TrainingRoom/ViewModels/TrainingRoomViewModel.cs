/*
 * Builds one game view model and four plugin view models, all sharing that same game instance.
 * Once the view loads, it places them in the docking layout. The game becomes a document in the
 * pane named GamesPane, which can float but cannot be closed. Each plugin becomes an anchorable in
 * PluginsPane. Both panes are found by name, so the view must declare them.
 */
using System.Windows;
using Caliburn.Micro;
using Xceed.Wpf.AvalonDock.Layout;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public class TrainingRoomViewModel : Screen
    {
        private LayoutDocumentPane _gamesPane;
        private GameViewModel _gameViewModel;
        private LayoutAnchorablePane _pluginsPane;

        public BindableCollection<PluginViewModel> Plugins { get; set; }

        public GameViewModel GameViewModel
        {
            get { return _gameViewModel; }
            set
            {
                _gameViewModel = value;
                NotifyOfPropertyChange(() => GameViewModel);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // FindName with an as cast yields null when the view lacks GamesPane, and the Add
            // below then throws. GameViewModel must already be set, because its DisplayName
            // becomes the title.
            _gamesPane = ((FrameworkElement)view).FindName("GamesPane") as LayoutDocumentPane;
            _gamesPane.Children.Add(new LayoutDocument
            {
                Content = GameViewModel,
                Title = GameViewModel.DisplayName,
                Description = "Game View",
                FloatingWidth = 480,
                FloatingHeight = 360,
                CanFloat = true,
                CanClose = false
            });

            _pluginsPane = ((FrameworkElement) view).FindName("PluginsPane") as LayoutAnchorablePane;
            // Plugins is read only once here, so plugins added to the collection after the view
            // loads get no anchorable.
            foreach(PluginViewModel plugin in Plugins)
            {
                _pluginsPane.Children.Add(new LayoutAnchorable
                {
                    Content = plugin,
                    Title = plugin.DisplayName,
                    AutoHideMinWidth = 300,
                    FloatingWidth = 300,
                    FloatingHeight = 500,
                    CanClose = false,
                    CanHide = false,
                    CanAutoHide = true
                });
            }
        }

        public TrainingRoomViewModel(IWindowManager windowManager, IEventAggregator events)
        {
            // Assigning through the property sets _gameViewModel before the plugins below are
            // built, so each of them receives this same instance rather than null.
            GameViewModel = new GameViewModel(events, false);
            var pluginVMs = new BindableCollection<PluginViewModel>();
            pluginVMs.Add(new ComboTrainerViewModel(windowManager, events, _gameViewModel));
            pluginVMs.Add(new AutoReversalViewModel(windowManager, events, _gameViewModel));
            pluginVMs.Add(new HitBoxViewerViewModel(events, _gameViewModel));
            pluginVMs.Add(new DirectorViewModel(events, _gameViewModel));
            Plugins = pluginVMs;
        }
    }
}

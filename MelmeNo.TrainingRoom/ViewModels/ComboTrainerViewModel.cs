/*
 * The combo trainer: a timeline docked in the view's ComboTrainerDockingManager, played to the
 * game for player one on PlaybackStart. Playback runs on its own thread, one game frame per step:
 * each step sends the current item's command state, highlights that item and sounds its cue on
 * the item's first frame. The keys are released at the end, and with Repeat set the timeline
 * plays again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using MelmeNo.Input.Utilities;
using MelmeNo.TrainingRoom.Utilities;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public class ComboTrainerViewModel : PluginViewModel
    {
        private DockingManager _comboTrainerDockingManager;
        private bool _repeat;

        public TimeLineViewModel TimeLineViewModel { get; private set; }

        /// <summary>
        /// The player the combo is played for.
        /// </summary>
        public PlayerNumber PlayerNumber { get; set; }

        public bool Repeat
        {
            get { return _repeat; }
            set
            {
                if (value == _repeat) return;
                _repeat = value;
                NotifyOfPropertyChange(() => Repeat);
            }
        }

        /// <summary>
        /// The view's docking manager, looked up when the view loads; it holds the timeline.
        /// </summary>
        public DockingManager ComboTrainerDockingManager
        {
            get { return _comboTrainerDockingManager; }
            private set
            {
                _comboTrainerDockingManager = value;
                NotifyOfPropertyChange(() => ComboTrainerDockingManager);
            }
        }

        public void PlaybackStart()
        {
            new Thread(DoPlayback).Start();
        }

        /// <summary>
        /// Plays the whole timeline once, then again for as long as Repeat stays set.
        /// </summary>
        private void DoPlayback()
        {
            do
            {
                var timelineQueue = new Queue<TimeLineItemViewModel>(TimeLineViewModel.TimeLineItems);
                var totalFrames = (uint)timelineQueue.Sum(t => t.WaitFrames);
                TimeLineItemViewModel item = null;
                uint frameCountdown = 0;

                for (var i = 0; i < totalFrames; i++)
                {
                    var previous = item;
                    TimeLineUtilities.CalculateTimeLineItemCountdown(ref frameCountdown, timelineQueue, ref item);
                    if (item != previous)
                    {
                        if (previous != null) previous.DeHighlight();
                        item.Highlight();
                    }

                    GameViewModel.SendPlayerInput((int)PlayerNumber, item.InputItemViewModel.InputItem.InputCommandState);
                    if (item.InputItemViewModel.PlaySound && item.WaitFrames == frameCountdown)
                    {
                        PlayCue(item);
                    }

                    frameCountdown--;
                    GameViewModel.WaitForFrames(1);
                }

                if (item != null) item.DeHighlight();
                GameViewModel.ReleasePlayerKeys((int)PlayerNumber);
            } while (Repeat);
        }

        /// <summary>
        /// The wait cue for an item with neither direction nor button, else the button cue and the
        /// direction cue for what it holds, as the auto reversal does.
        /// </summary>
        private static void PlayCue(TimeLineItemViewModel item)
        {
            var inputs = item.InputItemViewModel.InputItem.Inputs;
            var buttons = inputs.Intersect(InputResolver.Buttons).Any();
            var directions = inputs.Intersect(InputResolver.Directions).Any();
            if (!buttons && !directions)
            {
                Roadie.Instance.PlaySound("play s_wait from 0");
            }

            if (buttons)
            {
                Roadie.Instance.PlaySound("play s_pre_but from 0");
            }

            if (directions)
            {
                Roadie.Instance.PlaySound("play s_pre_dir from 0");
            }
        }

        /// <summary>
        /// Docks the timeline's view as the one document of ComboTrainerDockingManager.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            ComboTrainerDockingManager = ((FrameworkElement)view).FindName("ComboTrainerDockingManager") as DockingManager;
            var timeLineView = ViewLocator.LocateForModel(TimeLineViewModel, null, null);
            ViewModelBinder.Bind(TimeLineViewModel, timeLineView, null);
            ComboTrainerDockingManager.Layout = new LayoutRoot
            {
                RootPanel = new LayoutPanel(new LayoutDocumentPane(new LayoutDocument
                {
                    Content = timeLineView,
                    Title = TimeLineViewModel.DisplayName,
                    CanClose = false
                }))
            };
        }

        /// <summary>
        /// Plays for player one, once per start.
        /// </summary>
        public ComboTrainerViewModel(IWindowManager windowManager, IEventAggregator events, GameViewModel gameViewModel) : base(events, gameViewModel)
        {
            DisplayName = Application.Current.TryFindResource("ComboTrainer").ToString();
            PlayerNumber = PlayerNumber.One;
            TimeLineViewModel = new TimeLineViewModel(windowManager, events);
        }
    }
}

/*
 * The game as the training room's document. It holds the SF4Memory every plugin sends its inputs
 * through: WaitForFrames follows the game's frame counter, SendPlayerInput takes the player's
 * input over from the pad and writes it, and ReleasePlayerKeys clears it and hands the input back.
 * When its view loads, the running SSFIV window is docked into the view's GameHost (unless
 * detached), and choosing one of the Resolutions resizes that window.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Forms.Integration;
using Caliburn.Micro;
using MelmeNo.Common.Utilities;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public class GameViewModel : Screen
    {
        private readonly bool _detached;
        private readonly SF4Memory _sf4Memory;
        private IntPtr _gameWindow;
        private string _selectedResolution;

        /// <summary>
        /// Window sizes offered in the view, written as width x height.
        /// </summary>
        public BindableCollection<string> Resolutions { get; private set; }

        /// <summary>
        /// Sizes the game to the chosen width and height: the docked window through its host,
        /// whose panel it fills, a detached one directly.
        /// </summary>
        public string SelectedResolution
        {
            get { return _selectedResolution; }
            set
            {
                if (value == _selectedResolution) return;
                _selectedResolution = value;
                NotifyOfPropertyChange(() => SelectedResolution);
                var size = value.Split('x');
                var width = Int32.Parse(size[0]);
                var height = Int32.Parse(size[1]);
                if (_detached)
                {
                    NativeUtilities.MoveWindow(_gameWindow, 0, 0, width, height, true);
                }
                else
                {
                    GameHost.Width = width;
                    GameHost.Height = height;
                }
            }
        }

        public WindowsFormsHost GameHost { get; private set; }

        /// <summary>
        /// Returns once the game's frame counter has moved on frames frames from its value now.
        /// </summary>
        public void WaitForFrames(uint frames)
        {
            var target = _sf4Memory.GetFrameCount() + frames;
            while (_sf4Memory.GetFrameCount() < target)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Stops the game copying the pads into its input slots, then writes the command state
        /// into the player's slot, where it stays until the next write.
        /// </summary>
        public void SendPlayerInput(int player, SF4Memory.InputEnum inputCommandState)
        {
            _sf4Memory.SetManualInput(false);
            _sf4Memory.SendInput(inputCommandState, player);
        }

        /// <summary>
        /// Clears the player's slot and gives the input back to the pads.
        /// </summary>
        public void ReleasePlayerKeys(int player)
        {
            _sf4Memory.SendInput(SF4Memory.InputEnum.None, player);
            _sf4Memory.SetManualInput(true);
        }

        /// <summary>
        /// Looks up GameHost, gives it a Windows Forms panel and makes the SSFIV window a child of
        /// that panel, filling it whenever the panel is resized.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            GameHost = ((FrameworkElement)view).FindName("GameHost") as WindowsFormsHost;
            _gameWindow = Process.GetProcessesByName("SSFIV")[0].MainWindowHandle;
            if (_detached) return;

            var panel = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Fill };
            GameHost.Child = panel;
            NativeUtilities.SetParent(_gameWindow, panel.Handle);
            NativeUtilities.SetWindowLong(_gameWindow, NativeUtilities.GWL_STYLE, NativeUtilities.WS_CHILD | NativeUtilities.WS_VISIBLE);
            NativeUtilities.MoveWindow(_gameWindow, 0, 0, panel.Width, panel.Height, true);
            panel.Resize += (sender, e) => NativeUtilities.MoveWindow(_gameWindow, 0, 0, panel.Width, panel.Height, true);
        }

        /// <summary>
        /// detached leaves the game window where it is instead of docking it into GameHost.
        /// </summary>
        public GameViewModel(IEventAggregator events, bool detached)
        {
            DisplayName = Application.Current.TryFindResource("Game").ToString();
            _detached = detached;
            _sf4Memory = new SF4Memory();
            _sf4Memory.InitializeMemory();
            Resolutions = new BindableCollection<string> { "640x480", "800x600", "1024x768", "1280x720", "1600x900", "1920x1080" };
        }
    }
}

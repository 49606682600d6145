/*
 * Base of the four plugins docked beside the game: each gets the one GameViewModel that the
 * training room shares between them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Caliburn.Micro;
using EasyHook;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public abstract class PluginViewModel : Screen
    {
        public GameViewModel GameViewModel { get; private set; }

        /// <summary>
        /// Injects the library beside this assembly into the first SSFIV process, handing it the
        /// channel of the plugin's shared interface.
        /// </summary>
        protected void InjectLibrary(string libraryName, string channelName)
        {
            var library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, libraryName);
            RemoteHooking.Inject(Process.GetProcessesByName("SSFIV")[0].Id, library, library, channelName);
        }

        protected PluginViewModel(IEventAggregator events, GameViewModel gameViewModel)
        {
            GameViewModel = gameViewModel;
        }
    }
}

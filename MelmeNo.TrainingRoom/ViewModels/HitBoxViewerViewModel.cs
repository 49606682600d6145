/*
 * The hit box viewer plugin. It serves a HitBoxViewerInterface over IPC for the injected
 * MelmeNo.HitBoxViewer.dll and holds a client proxy of that same object, so every setting below
 * reads and writes the interface's field that the library polls. Inject puts the library into the
 * running SSFIV; clearing Active ends it.
 */
using System;
using System.Runtime.Remoting;
using System.Windows;
using Caliburn.Micro;
using EasyHook;
using MelmeNo.Injector.Remotes;

namespace MelmeNo.TrainingRoom.ViewModels
{
    /// <summary>
    /// Every property passes straight through to the proxy: the getter reads the interface's
    /// current value, and the setter writes it and raises the change notice on every assignment,
    /// with no local copy kept.
    /// </summary>
    public class HitBoxViewerViewModel : PluginViewModel
    {
        /// <summary>
        /// Written by IpcCreateServer through its ref parameter; the client connects by it, and
        /// Inject hands it to the library.
        /// </summary>
        private readonly string _channelName;
        /// <summary>
        /// Proxy to the singleton served on the channel, so reads and writes here reach the same
        /// object the library is given.
        /// </summary>
        private readonly HitBoxViewerInterface _hitBoxViewerInterface;

        /// <summary>
        /// Reads come from the interface, so a change made on the other side reaches the view only
        /// when a change notice for Active is raised.
        /// </summary>
        public bool Active
        {
            get { return _hitBoxViewerInterface.Active; }
            set
            {
                _hitBoxViewerInterface.Active = value;
                NotifyOfPropertyChange(() => Active);
            }
        }

        /// <summary>
        /// The box kinds below are independent flags, each written to its own field; any mix of
        /// them may be set.
        /// </summary>
        public bool HurtBoxes
        {
            get { return _hitBoxViewerInterface.HurtBoxes; }
            set
            {
                _hitBoxViewerInterface.HurtBoxes = value;
                NotifyOfPropertyChange(() => HurtBoxes);
            }
        }

        public bool StrikeBoxes
        {
            get { return _hitBoxViewerInterface.StrikeBoxes; }
            set
            {
                _hitBoxViewerInterface.StrikeBoxes = value;
                NotifyOfPropertyChange(() => StrikeBoxes);
            }
        }

        public bool ProjectileBoxes
        {
            get { return _hitBoxViewerInterface.ProjectileBoxes; }
            set
            {
                _hitBoxViewerInterface.ProjectileBoxes = value;
                NotifyOfPropertyChange(() => ProjectileBoxes);
            }
        }

        public bool ThrowBoxes
        {
            get { return _hitBoxViewerInterface.ThrowBoxes; }
            set
            {
                _hitBoxViewerInterface.ThrowBoxes = value;
                NotifyOfPropertyChange(() => ThrowBoxes);
            }
        }

        public bool ProximityBoxes
        {
            get { return _hitBoxViewerInterface.ProximityBoxes; }
            set
            {
                _hitBoxViewerInterface.ProximityBoxes = value;
                NotifyOfPropertyChange(() => ProximityBoxes);
            }
        }

        public bool PushBoxes
        {
            get { return _hitBoxViewerInterface.PushBoxes; }
            set
            {
                _hitBoxViewerInterface.PushBoxes = value;
                NotifyOfPropertyChange(() => PushBoxes);
            }
        }

        public bool DebugData
        {
            get { return _hitBoxViewerInterface.DebugData; }
            set
            {
                _hitBoxViewerInterface.DebugData = value;
                NotifyOfPropertyChange(() => DebugData);
            }
        }

        public bool ChargeIndicators
        {
            get { return _hitBoxViewerInterface.ChargeIndicators; }
            set
            {
                _hitBoxViewerInterface.ChargeIndicators = value;
                NotifyOfPropertyChange(() => ChargeIndicators);
            }
        }

        public bool PositionBoxes
        {
            get { return _hitBoxViewerInterface.PositionBoxes; }
            set
            {
                _hitBoxViewerInterface.PositionBoxes = value;
                NotifyOfPropertyChange(() => PositionBoxes);
            }
        }

        /// <summary>
        /// The only setting that is not a flag; the double is passed on as given, with no range
        /// applied here.
        /// </summary>
        public double Speed
        {
            get { return _hitBoxViewerInterface.Speed; }
            set
            {
                _hitBoxViewerInterface.Speed = value;
                NotifyOfPropertyChange(() => Speed);
            }
        }

        /// <summary>
        /// Injects MelmeNo.HitBoxViewer.dll into the first SSFIV process, handing it the channel
        /// name; Active is set for the view, as the library's Run sets it.
        /// </summary>
        public void Inject()
        {
            // With no SSFIV process running, the process lookup throws and Active is left
            // unchanged.
            InjectLibrary("MelmeNo.HitBoxViewer.dll", _channelName);
            // Goes through the setter, so the interface receives true as well as the view being
            // notified.
            Active = true;
        }

        public HitBoxViewerViewModel(IEventAggregator events, GameViewModel gameViewModel) : base(events, gameViewModel)
        {
            // A missing HitBoxViewer resource makes TryFindResource return null, and ToString then
            // throws.
            DisplayName = Application.Current.TryFindResource("HitBoxViewer").ToString();
            // The server has to exist before the next line, which connects by the name this call
            // writes into _channelName.
            RemoteHooking.IpcCreateServer<HitBoxViewerInterface>(ref _channelName, WellKnownObjectMode.Singleton);
            // No initial settings are written here, so every flag starts at the interface's own
            // default.
            _hitBoxViewerInterface = RemoteHooking.IpcConnectClient<HitBoxViewerInterface>(_channelName);
        }
    }
}

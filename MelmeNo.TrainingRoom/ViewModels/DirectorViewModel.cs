/*
 * The director plugin. It serves a DirectorInterface over IPC for the injected
 * MelmeNo.Director.dll and holds a client proxy of that same object, so every setting below reads
 * and writes the interface's field that the library polls; the camera's eight values write the
 * whole CameraInformationModel. Inject puts the library into the running SSFIV; clearing Active
 * ends it.
 */
using System;
using System.Runtime.Remoting;
using System.Windows;
using Caliburn.Micro;
using EasyHook;
using MelmeNo.Injector.Remotes;
using MelmeNo.Remote;

namespace MelmeNo.TrainingRoom.ViewModels
{
    /// <summary>
    /// Each property below passes straight through: the getter asks the proxy for the current
    /// value, and the setter writes through it and raises the change notice on every assignment,
    /// even of an unchanged value. Only the eight camera values keep a local copy.
    /// </summary>
    public class DirectorViewModel : PluginViewModel
    {
        /// <summary>
        /// Filled by IpcCreateServer through its ref parameter in the constructor; the same name
        /// then connects the client proxy and is handed to the injected library by Inject.
        /// </summary>
        private readonly string _channelName;
        /// <summary>
        /// The proxy every setting goes through; because the server is a singleton, it reaches the
        /// one object served on the channel.
        /// </summary>
        private readonly DirectorInterface _directorInterface;

        /// <summary>
        /// The camera of the static and follow modes. It crosses the channel as a copy, so each
        /// change hands the interface the whole model again.
        /// </summary>
        private readonly CameraInformationModel _camera = new CameraInformationModel { Zoom = 1 };

        /// <summary>
        /// The camera modes offered in the view.
        /// </summary>
        public Array CameraTypes
        {
            // A new array on each read, holding every CameraTypeEnum value in declaration order,
            // for the view to offer as choices.
            get { return Enum.GetValues(typeof(DirectorInterface.CameraTypeEnum)); }
        }

        /// <summary>
        /// Read from the interface, so a value written from the other side shows in the view only
        /// once a change notice for Active is raised.
        /// </summary>
        public bool Active
        {
            get { return _directorInterface.Active; }
            set
            {
                _directorInterface.Active = value;
                NotifyOfPropertyChange(() => Active);
            }
        }

        /// <summary>
        /// Takes one of the values listed by CameraTypes and writes it to the interface at once.
        /// </summary>
        public DirectorInterface.CameraTypeEnum CameraType
        {
            get { return _directorInterface.CameraType; }
            set
            {
                _directorInterface.CameraType = value;
                NotifyOfPropertyChange(() => CameraType);
            }
        }

        public bool DisableCamShake
        {
            get { return _directorInterface.DisableCamShake; }
            set
            {
                _directorInterface.DisableCamShake = value;
                NotifyOfPropertyChange(() => DisableCamShake);
            }
        }

        public bool DisableCinematicCam
        {
            get { return _directorInterface.DisableCinematicCam; }
            set
            {
                _directorInterface.DisableCinematicCam = value;
                NotifyOfPropertyChange(() => DisableCinematicCam);
            }
        }

        /// <summary>
        /// The lock settings for each player, and the free ones after them, are independent flags;
        /// nothing here keeps two of them from being set together.
        /// </summary>
        public bool CamLockP1
        {
            get { return _directorInterface.CamLockP1; }
            set
            {
                _directorInterface.CamLockP1 = value;
                NotifyOfPropertyChange(() => CamLockP1);
            }
        }

        public bool CamLockP1Head
        {
            get { return _directorInterface.CamLockP1Head; }
            set
            {
                _directorInterface.CamLockP1Head = value;
                NotifyOfPropertyChange(() => CamLockP1Head);
            }
        }

        public bool CamLockP2
        {
            get { return _directorInterface.CamLockP2; }
            set
            {
                _directorInterface.CamLockP2 = value;
                NotifyOfPropertyChange(() => CamLockP2);
            }
        }

        public bool CamLockP2Head
        {
            get { return _directorInterface.CamLockP2Head; }
            set
            {
                _directorInterface.CamLockP2Head = value;
                NotifyOfPropertyChange(() => CamLockP2Head);
            }
        }

        /// <summary>
        /// The angle locks are flags separate from the position locks above, each written to its
        /// own interface field.
        /// </summary>
        public bool CamAngleLockP1
        {
            get { return _directorInterface.CamAngleLockP1; }
            set
            {
                _directorInterface.CamAngleLockP1 = value;
                NotifyOfPropertyChange(() => CamAngleLockP1);
            }
        }

        public bool CamAngleLockP1Head
        {
            get { return _directorInterface.CamAngleLockP1Head; }
            set
            {
                _directorInterface.CamAngleLockP1Head = value;
                NotifyOfPropertyChange(() => CamAngleLockP1Head);
            }
        }

        public bool CamAngleLockP2
        {
            get { return _directorInterface.CamAngleLockP2; }
            set
            {
                _directorInterface.CamAngleLockP2 = value;
                NotifyOfPropertyChange(() => CamAngleLockP2);
            }
        }

        public bool CamAngleLockP2Head
        {
            get { return _directorInterface.CamAngleLockP2Head; }
            set
            {
                _directorInterface.CamAngleLockP2Head = value;
                NotifyOfPropertyChange(() => CamAngleLockP2Head);
            }
        }

        public bool CamLockFreeMovement
        {
            get { return _directorInterface.CamLockFreeMovement; }
            set
            {
                _directorInterface.CamLockFreeMovement = value;
                NotifyOfPropertyChange(() => CamLockFreeMovement);
            }
        }

        public bool CamLockFreeAngle
        {
            get { return _directorInterface.CamLockFreeAngle; }
            set
            {
                _directorInterface.CamLockFreeAngle = value;
                NotifyOfPropertyChange(() => CamLockFreeAngle);
            }
        }

        /// <summary>
        /// The two sensitivities are passed on as given, with no range applied here.
        /// </summary>
        public float KeyboardSensitivity
        {
            get { return _directorInterface.KeyboardSensitivity; }
            set
            {
                _directorInterface.KeyboardSensitivity = value;
                NotifyOfPropertyChange(() => KeyboardSensitivity);
            }
        }

        public float MouseSensitivity
        {
            get { return _directorInterface.MouseSensitivity; }
            set
            {
                _directorInterface.MouseSensitivity = value;
                NotifyOfPropertyChange(() => MouseSensitivity);
            }
        }

        public float PositionX
        {
            // Read from _camera, not from the interface, so the view shows the last values set
            // here rather than anything held on the other side.
            get { return _camera.PositionX; }
            set
            {
                _camera.PositionX = value;
                // Sending the whole model means a change to PositionX also resends the other seven
                // values as _camera holds them, replacing whatever the interface's copy had for
                // them.
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => PositionX);
            }
        }

        public float PositionY
        {
            get { return _camera.PositionY; }
            set
            {
                _camera.PositionY = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => PositionY);
            }
        }

        public float PositionZ
        {
            get { return _camera.PositionZ; }
            set
            {
                _camera.PositionZ = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => PositionZ);
            }
        }

        public float TargetX
        {
            get { return _camera.TargetX; }
            set
            {
                _camera.TargetX = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => TargetX);
            }
        }

        public float TargetY
        {
            get { return _camera.TargetY; }
            set
            {
                _camera.TargetY = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => TargetY);
            }
        }

        public float TargetZ
        {
            get { return _camera.TargetZ; }
            set
            {
                _camera.TargetZ = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => TargetZ);
            }
        }

        public float Roll
        {
            get { return _camera.Roll; }
            set
            {
                _camera.Roll = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => Roll);
            }
        }

        /// <summary>
        /// Starts at 1 from _camera's initializer; the other seven start at their field defaults.
        /// </summary>
        public float Zoom
        {
            get { return _camera.Zoom; }
            set
            {
                _camera.Zoom = value;
                _directorInterface.CameraInformationModel = _camera;
                NotifyOfPropertyChange(() => Zoom);
            }
        }

        /// <summary>
        /// Injects MelmeNo.Director.dll into the first SSFIV process, handing it the channel
        /// name; Active is set for the view, as the library's Run sets it.
        /// </summary>
        public void Inject()
        {
            // If no SSFIV process is running, the process lookup in InjectLibrary throws before
            // Active is set, so the flag stays as it was.
            InjectLibrary("MelmeNo.Director.dll", _channelName);
            // Goes through the setter, so the interface receives true as well as the view being
            // notified.
            Active = true;
        }

        /// <summary>
        /// The static and follow cameras read CameraInformationModel, so it starts as the camera
        /// above, at zoom 1.
        /// </summary>
        public DirectorViewModel(IEventAggregator events, GameViewModel gameViewModel) : base(events, gameViewModel)
        {
            // A missing Director resource makes TryFindResource return null, and ToString then
            // throws, so the view model cannot be built without it.
            DisplayName = Application.Current.TryFindResource("Director").ToString();
            // The server is created first because the client on the next line connects by the
            // channel name this call writes into _channelName. Singleton mode means one
            // DirectorInterface instance answers every caller.
            RemoteHooking.IpcCreateServer<DirectorInterface>(ref _channelName, WellKnownObjectMode.Singleton);
            _directorInterface = RemoteHooking.IpcConnectClient<DirectorInterface>(_channelName);
            // Puts the zoom-1 camera on the interface at construction, before Inject can run, so
            // it is already in place when the library starts.
            _directorInterface.CameraInformationModel = _camera;
        }
    }
}

/*
 * The editable form of one timeline step: a numpad direction, the six buttons, the frames it is
 * held for and whether its cue sound plays. Changing the direction or a button rebuilds the
 * InputItem's Inputs, so its InputCommandState always matches what is shown. Every change raises
 * PropertyChanged with the property's name.
 */
using System.ComponentModel;
using System.Linq;
using MelmeNo.Input.Models;
using MelmeNo.Input.Utilities;

namespace MelmeNo.Input.ViewModels
{
    public class InputItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Neutral resolves to no direction flags, so a new step with no buttons has empty Inputs
        /// and a command state of None.
        /// </summary>
        private DirectionState _direction = DirectionState.Neutral;
        private bool _lightPunch;
        private bool _mediumPunch;
        private bool _heavyPunch;
        private bool _lightKick;
        private bool _mediumKick;
        private bool _heavyKick;
        private bool _playSound;
        private uint _waitFrames;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set only in the constructor; the setters swap just its Inputs array, so any holder of
        /// this InputItem sees every edit.
        /// </summary>
        public InputItem InputItem { get; private set; }

        public DirectionState Direction
        {
            get { return _direction; }
            set
            {
                // The equality check skips both the rebuild and the notification when a binding
                // writes back the same value.
                if (value == _direction) return;
                _direction = value;
                UpdateInputs();
                OnPropertyChanged("Direction");
            }
        }

        public bool LightPunch
        {
            get { return _lightPunch; }
            set
            {
                if (value == _lightPunch) return;
                _lightPunch = value;
                // UpdateInputs reads the button properties, so the field has to be set before the
                // call; the other way round, the rebuild would use the old value.
                UpdateInputs();
                OnPropertyChanged("LightPunch");
            }
        }

        public bool MediumPunch
        {
            get { return _mediumPunch; }
            set
            {
                if (value == _mediumPunch) return;
                _mediumPunch = value;
                UpdateInputs();
                OnPropertyChanged("MediumPunch");
            }
        }

        public bool HeavyPunch
        {
            get { return _heavyPunch; }
            set
            {
                if (value == _heavyPunch) return;
                _heavyPunch = value;
                UpdateInputs();
                OnPropertyChanged("HeavyPunch");
            }
        }

        public bool LightKick
        {
            get { return _lightKick; }
            set
            {
                if (value == _lightKick) return;
                _lightKick = value;
                UpdateInputs();
                OnPropertyChanged("LightKick");
            }
        }

        public bool MediumKick
        {
            get { return _mediumKick; }
            set
            {
                if (value == _mediumKick) return;
                _mediumKick = value;
                UpdateInputs();
                OnPropertyChanged("MediumKick");
            }
        }

        public bool HeavyKick
        {
            get { return _heavyKick; }
            set
            {
                if (value == _heavyKick) return;
                _heavyKick = value;
                UpdateInputs();
                OnPropertyChanged("HeavyKick");
            }
        }

        /// <summary>
        /// Neither this nor WaitFrames calls UpdateInputs, since neither changes the inputs held.
        /// </summary>
        public bool PlaySound
        {
            get { return _playSound; }
            set
            {
                if (value == _playSound) return;
                _playSound = value;
                OnPropertyChanged("PlaySound");
            }
        }

        /// <summary>
        /// How many frames the step is held for; a uint, so it cannot go below zero.
        /// </summary>
        public uint WaitFrames
        {
            get { return _waitFrames; }
            set
            {
                if (value == _waitFrames) return;
                _waitFrames = value;
                OnPropertyChanged("WaitFrames");
            }
        }

        /// <summary>
        /// The direction's flags first, then the pressed buttons in InputResolver.Buttons order.
        /// </summary>
        private void UpdateInputs()
        {
            // This order must match InputResolver.Buttons, because Where pairs each flag with
            // pressed by index: with LightPunch and HeavyKick ticked, indexes 0 and 5 pass, giving
            // LightPunch then HeavyKick.
            var pressed = new[] { LightPunch, MediumPunch, HeavyPunch, LightKick, MediumKick, HeavyKick };
            var buttons = InputResolver.Buttons.Where((button, index) => pressed[index]);
            // A new array replaces the old one each time, so flags from an earlier state never
            // linger; DownRight with MediumKick gives Down, Right, MediumKick.
            InputItem.Inputs = InputResolver.ResolveDirection(Direction).Concat(buttons).ToArray();
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps a subscriber removed between the null check and
            // the call from leaving it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public InputItemViewModel()
        {
            // This has to exist before any setter runs, since UpdateInputs writes into it.
            InputItem = new InputItem();
        }
    }
}

/*
 * Represents one step of a timeline: a direction, six attack buttons, a sound flag and a wait in
 * frames, all stored in a wrapped InputItemViewModel. Setters write through to that input item,
 * and any change event it raises runs Update, which re-raises every input-backed property for the
 * view. StartFrame is derived from the item's position in the parent TimeLineViewModel by summing
 * earlier waits. Because of that, a WaitFrames change makes every sibling refresh its start frame.
 */
namespace MelmeNo.TrainingRoom.ViewModels {
    using Caliburn.Micro;
    using MelmeNo.Input.Models;
    using MelmeNo.Input.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public class TimeLineItemViewModel : Screen {
        private InputItemViewModel _inputItemViewModel;
        private bool _isActiveItem;

        public bool IsActiveItem {
            get {
                return _isActiveItem;
            }
            set {
                // There is no equality check here, so every assignment raises a notification even
                // when the value is unchanged.
                _isActiveItem = value;
                NotifyOfPropertyChange(() => IsActiveItem);
            }
        }

        public InputItemViewModel InputItemViewModel {
            get {
                return _inputItemViewModel;
            }
            set {
                if (value == _inputItemViewModel) {
                    return;
                }
                // The old input item is unsubscribed before the swap so that its later changes no
                // longer trigger this item's Update. Both constructors set the field, so the first
                // swap has a handler to remove.
                _inputItemViewModel.PropertyChanged -= InputItemViewModelPropertyChanged;
                _inputItemViewModel = value;
                _inputItemViewModel.PropertyChanged += InputItemViewModelPropertyChanged;
                NotifyOfPropertyChange(() => InputItemViewModel);
                Update();
            }
        }

        public DirectionState Direction {
            get {
                return InputItemViewModel.Direction;
            }
            set {
                InputItemViewModel.Direction = value;
                NotifyOfPropertyChange(() => Direction);
            }
        }

        public bool LightPunch {
            get {
                return InputItemViewModel.LightPunch;
            }
            set {
                InputItemViewModel.LightPunch = value;
                NotifyOfPropertyChange(() => LightPunch);
            }
        }

        public bool MediumPunch {
            get {
                return InputItemViewModel.MediumPunch;
            }
            set {
                InputItemViewModel.MediumPunch = value;
                NotifyOfPropertyChange(() => MediumPunch);
            }
        }

        public bool HeavyPunch {
            get {
                return InputItemViewModel.HeavyPunch;
            }
            set {
                InputItemViewModel.HeavyPunch = value;
                NotifyOfPropertyChange(() => HeavyPunch);
            }
        }

        public bool LightKick {
            get {
                return InputItemViewModel.LightKick;
            }
            set {
                InputItemViewModel.LightKick = value;
                NotifyOfPropertyChange(() => LightKick);
            }
        }

        public bool MediumKick {
            get {
                return InputItemViewModel.MediumKick;
            }
            set {
                InputItemViewModel.MediumKick = value;
                NotifyOfPropertyChange(() => MediumKick);
            }
        }

        public bool HeavyKick {
            get {
                return InputItemViewModel.HeavyKick;
            }
            set {
                InputItemViewModel.HeavyKick = value;
                NotifyOfPropertyChange(() => HeavyKick);
            }
        }

        public bool PlaySound {
            get {
                return InputItemViewModel.PlaySound;
            }
            set {
                InputItemViewModel.PlaySound = value;
                NotifyOfPropertyChange(() => PlaySound);
            }
        }

        public uint WaitFrames {
            get {
                return InputItemViewModel.WaitFrames;
            }
            set {
                InputItemViewModel.WaitFrames = value;
                NotifyOfPropertyChange(() => WaitFrames);
                // This item's own start frame depends only on earlier items, but its Description
                // includes WaitFrames. Every item in the parent's Items then re-raises StartFrame
                // because later items shift. Without a TimeLineViewModel parent, that step is
                // skipped.
                NotifyOfPropertyChange(() => StartFrame);
                NotifyOfPropertyChange(() => Description);
                (Parent as TimeLineViewModel)?.Items.Apply(item => item.NotifyOfPropertyChange(() => StartFrame));
            }
        }

        public UInt64 StartFrame {
            get {
                // Example: with waits 3, 5 and 2, the third item has index 2, and Take(2) keeps 3
                // and 5, so it starts on frame 8; the first item starts on 0. An item missing from
                // TimeLineItems gets index -1, Take yields nothing, and the result is 0.
                var index = ((TimeLineViewModel)Parent).TimeLineItems.IndexOf(this);
                var precedingItems = ((TimeLineViewModel)Parent).TimeLineItems.Take(index);
                return (UInt64)precedingItems.Sum(item => item.WaitFrames);
            }
        }

        public string Description {
            get {
                // For the example above, the third item reads "Starts on frame 8 and lasts 2
                // frames."
                return String.Format("Starts on frame {0} and lasts {1} frames.", StartFrame, WaitFrames);
            }
        }

        private void InputItemViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Any property change, whichever it is, refreshes all input-backed properties rather
            // than only the one that changed.
            Update();
        }

        public void DeHighlight() {
            // OnUIThread lets callers on any thread flip the bound flag while the change itself
            // runs on the UI thread.
            Execute.OnUIThread(() => IsActiveItem = false);
        }

        public void Highlight() {
            Execute.OnUIThread(() => IsActiveItem = true);
        }

        public void TryHighlight(object sender, KeyboardFocusChangedEventArgs e) {
            // Only focus arriving through a ToggleButton highlights. Focus from other controls is
            // ignored, and nothing here clears the highlight.
            if (sender is System.Windows.Controls.Primitives.ToggleButton) {
                Highlight();
            }
        }

        /// <summary>
        /// StartFrame and Description are not raised here; only the WaitFrames setter refreshes
        /// them.
        /// </summary>
        public void Update() {
            NotifyOfPropertyChange(() => Direction);
            NotifyOfPropertyChange(() => WaitFrames);
            NotifyOfPropertyChange(() => LightPunch);
            NotifyOfPropertyChange(() => MediumPunch);
            NotifyOfPropertyChange(() => HeavyPunch);
            NotifyOfPropertyChange(() => LightKick);
            NotifyOfPropertyChange(() => MediumKick);
            NotifyOfPropertyChange(() => HeavyKick);
            NotifyOfPropertyChange(() => PlaySound);
        }

        public TimeLineItemViewModel(TimeLineViewModel parent) {
            Parent = parent;
            _inputItemViewModel = new InputItemViewModel();
            InputItemViewModel.PropertyChanged += InputItemViewModelPropertyChanged;
            // A new step starts with a one-frame wait. The handler is attached first, so this
            // assignment already reaches Update if the input item reports it.
            _inputItemViewModel.WaitFrames = 1;
        }

        public TimeLineItemViewModel() {
            // Without a parent, StartFrame and Description throw until Parent is set, and the
            // WaitFrames setter skips the sibling refresh.
            _inputItemViewModel = new InputItemViewModel();
            InputItemViewModel.PropertyChanged += InputItemViewModelPropertyChanged;
            _inputItemViewModel.WaitFrames = 1;
        }
    }
}

/*
 * Lets the user edit a timeline's description, notation, file location and author in a dialog
 * screen. Each property reads and writes straight through to the wrapped TimeLineViewModel, so
 * edits reach the timeline as they are made, whatever the dialog result. BrowseFileLocation fills
 * FileLocation from a save-file picker. Save and Cancel close the screen with a true or false
 * result for whoever showed it.
 */
namespace MelmeNo.TrainingRoom.ViewModels {
    using Caliburn.Micro;
    using Microsoft.Win32;
    using System.Windows;

    public class SaveTimeLineDialogViewModel : Screen {
        private TimeLineViewModel _timeLineViewModel;

        public string Description {
            get {
                return _timeLineViewModel.Description;
            }
            set {
                // Equal values return early, so no change notification is raised when nothing
                // changed. The other three setters follow the same pattern.
                if (value == _timeLineViewModel.Description) {
                    return;
                }
                _timeLineViewModel.Description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string Notation {
            get {
                return _timeLineViewModel.Notation;
            }
            set {
                if (value == _timeLineViewModel.Notation) {
                    return;
                }
                _timeLineViewModel.Notation = value;
                NotifyOfPropertyChange(() => Notation);
            }
        }

        public string FileLocation {
            get {
                return _timeLineViewModel.FileLocation;
            }
            set {
                if (value == _timeLineViewModel.FileLocation) {
                    return;
                }
                _timeLineViewModel.FileLocation = value;
                NotifyOfPropertyChange(() => FileLocation);
            }
        }

        public string Author {
            get {
                return _timeLineViewModel.Author;
            }
            set {
                if (value == _timeLineViewModel.Author) {
                    return;
                }
                _timeLineViewModel.Author = value;
                NotifyOfPropertyChange(() => Author);
            }
        }

        public void BrowseFileLocation() {
            var saveFileDialog = new SaveFileDialog { Filter = "SF4 Combo|*.cmb", Title = "Save your combo file..." };
            // ShowDialog returns a nullable bool, and GetValueOrDefault turns null into false, so
            // only a confirmed choice replaces FileLocation.
            var result = saveFileDialog.ShowDialog().GetValueOrDefault();
            if (result == true) {
                FileLocation = saveFileDialog.FileName;
            }
        }

        public void Save() {
            TryClose(true);
        }

        public void Cancel() {
            TryClose(false);
        }

        public SaveTimeLineDialogViewModel(TimeLineViewModel timeLineViewModel) {
            _timeLineViewModel = timeLineViewModel;
            // The title comes from the application resource keyed SaveTimeLine. If that key is
            // absent, TryFindResource returns null and ToString throws.
            DisplayName = Application.Current.TryFindResource("SaveTimeLine").ToString();
        }
    }
}

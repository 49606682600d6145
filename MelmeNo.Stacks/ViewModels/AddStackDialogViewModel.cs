/*
 * The dialog that asks for the location of a collection's stackconfig. It closes with true when the
 * user adds it and false when the user cancels; StacksViewModel.AddStack reads Location afterwards.
 */
using Caliburn.Micro;

namespace MelmeNo.Stacks.ViewModels
{
    public class AddStackDialogViewModel : Screen
    {
        private string _location;

        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                if (value == _location)
                {
                    return;
                }
                _location = value;
                NotifyOfPropertyChange(() => Location);
            }
        }

        public void Add()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public AddStackDialogViewModel()
        {
            DisplayName = "Add a stack";
        }
    }
}

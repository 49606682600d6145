/*
 * The dialog that asks for the folder to publish as a collection and for what its stackconfig
 * carries: the name, the description, the domain it is served at and the stack directory on that
 * domain. It closes with true when the user generates and false when the user cancels;
 * StacksViewModel.GenerateStack reads the fields afterwards.
 */
using Caliburn.Micro;

namespace MelmeNo.Stacks.ViewModels
{
    public class GenerateStackDialogViewModel : Screen
    {
        private string _rootFolder;
        private string _name;
        private string _description;
        private string _domain;
        private string _stackDir;

        public string RootFolder
        {
            get
            {
                return _rootFolder;
            }
            set
            {
                if (value == _rootFolder)
                {
                    return;
                }
                _rootFolder = value;
                NotifyOfPropertyChange(() => RootFolder);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value == _name)
                {
                    return;
                }
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value == _description)
                {
                    return;
                }
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                if (value == _domain)
                {
                    return;
                }
                _domain = value;
                NotifyOfPropertyChange(() => Domain);
            }
        }

        public string StackDir
        {
            get
            {
                return _stackDir;
            }
            set
            {
                if (value == _stackDir)
                {
                    return;
                }
                _stackDir = value;
                NotifyOfPropertyChange(() => StackDir);
            }
        }

        public void Generate()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public GenerateStackDialogViewModel()
        {
            DisplayName = "Generate a stack";
        }
    }
}

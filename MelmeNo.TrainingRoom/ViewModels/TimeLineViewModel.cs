/*
 * A timeline of inputs: its items are TimeLineItemViewModels played in order, each for its
 * WaitFrames. Items are added and removed from the view; Enabled lets the auto reversal replay
 * it. SaveTimeLine asks for the description, notation, author and file through the save dialog
 * and, when the dialog is saved, writes the timeline as XML to the chosen .cmb file.
 */
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Caliburn.Micro;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public class TimeLineViewModel : Conductor<TimeLineItemViewModel>.Collection.AllActive
    {
        private readonly IWindowManager _windowManager;
        private string _author;
        private string _description;
        private bool _enabled;
        private string _fileLocation;
        private string _notation;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                NotifyOfPropertyChange(() => Enabled);
            }
        }

        /// <summary>
        /// The items in playing order; the same collection as Items.
        /// </summary>
        public IObservableCollection<TimeLineItemViewModel> TimeLineItems
        {
            get { return Items; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string Notation
        {
            get { return _notation; }
            set
            {
                if (value == _notation) return;
                _notation = value;
                NotifyOfPropertyChange(() => Notation);
            }
        }

        public string FileLocation
        {
            get { return _fileLocation; }
            set
            {
                if (value == _fileLocation) return;
                _fileLocation = value;
                NotifyOfPropertyChange(() => FileLocation);
            }
        }

        public string Author
        {
            get { return _author; }
            set
            {
                if (value == _author) return;
                _author = value;
                NotifyOfPropertyChange(() => Author);
            }
        }

        /// <summary>
        /// Appends a neutral item of one frame.
        /// </summary>
        public void AddItem()
        {
            Items.Add(new TimeLineItemViewModel(this));
        }

        public void RemoveItem(TimeLineItemViewModel item)
        {
            Items.Remove(item);
        }

        public void SaveTimeLine()
        {
            if (_windowManager.ShowDialog(new SaveTimeLineDialogViewModel(this)) == true)
            {
                WriteTimeLine();
            }
        }

        /// <summary>
        /// One combo element with the timeline's texts, holding one input element per item.
        /// </summary>
        private void WriteTimeLine()
        {
            new XDocument(new XElement("combo",
                new XAttribute("description", Description ?? ""),
                new XAttribute("notation", Notation ?? ""),
                new XAttribute("author", Author ?? ""),
                TimeLineItems.Select(item => new XElement("input",
                    new XAttribute("direction", item.Direction),
                    new XAttribute("lightpunch", item.LightPunch),
                    new XAttribute("mediumpunch", item.MediumPunch),
                    new XAttribute("heavypunch", item.HeavyPunch),
                    new XAttribute("lightkick", item.LightKick),
                    new XAttribute("mediumkick", item.MediumKick),
                    new XAttribute("heavykick", item.HeavyKick),
                    new XAttribute("waitframes", item.WaitFrames),
                    new XAttribute("playsound", item.PlaySound))))).Save(FileLocation);
        }

        public TimeLineViewModel(IWindowManager windowManager, IEventAggregator events)
        {
            _windowManager = windowManager;
            DisplayName = Application.Current.TryFindResource("TimeLine").ToString();
        }
    }
}

/*
 * One section of a collection: the subfolder published at Location. On activation it downloads,
 * on a background task, the description file that StackGeneratorUtilities.GenerateSubStack wrote
 * into that subfolder and lists the files it names. A successful parse marks the section as cached,
 * and a network failure leaves it uncached so the next activation tries again.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Caliburn.Micro;
using MelmeNo.Stacks.Utilities;

namespace MelmeNo.Stacks.ViewModels
{
    public class SubStackViewModel : Screen
    {
        public Uri Location { get; set; }
        public BindableCollection<string> Files { get; private set; }

        private readonly IEventAggregator _events;
        private bool _isCached;

        protected override void OnActivate()
        {
            base.OnActivate();

            if (!_isCached)
            {
                ProcessSubStack();
            }
        }

        /// <summary>
        /// Reads the description file at Location on a background task and replaces Files with the
        /// names of its file elements.
        /// </summary>
        private void ProcessSubStack()
        {
            Task.Run(() =>
            {
                try
                {
                    var webClient = new WebClient();
                    var str = webClient.DownloadString(new Uri(Location, StackGeneratorUtilities.SubStackFileName));
                    var files = XDocument.Parse(str).Root.Elements("file").Select(file => file.Attribute("name").Value).ToList();

                    Execute.OnUIThread(() =>
                    {
                        Files.Clear();
                        Files.AddRange(files);
                    });

                    _isCached = true;
                }
                catch (WebException)
                {
                    _isCached = false;
                }
            });
        }

        public SubStackViewModel(IEventAggregator events, Uri location, string name)
        {
            _events = events;
            Location = location;
            DisplayName = name;
            Files = new BindableCollection<string>();
        }
    }
}

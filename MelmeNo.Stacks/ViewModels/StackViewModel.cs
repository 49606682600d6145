/*
 * Represents one collection. It downloads the XML description at Location on a background task and
 * copies its name, description, domain and directory attributes into properties. It then builds
 * one section per substack element, adding sections and activating the first one on the UI thread.
 * A download marks the collection as cached, so later activations skip it, while a network or
 * parse failure clears the flag so that the next activation tries again.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Caliburn.Micro;

namespace MelmeNo.Stacks.ViewModels
{
    public class StackViewModel : Conductor<SubStackViewModel>.Collection.OneActive
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public Uri Location { get; set; }
        public string Domain { get; set; }
        public string StackDir { get; set; }

        private readonly IEventAggregator _events;
        /// <summary>
        /// Set when a download starts, so that an activation meanwhile starts no second one, and
        /// reset when the download or parse fails so that OnActivate retries.
        /// </summary>
        private bool _isCached;

        protected override void OnActivate()
        {
            base.OnActivate();

            if (!_isCached)
            {
                ProcessStackConfig();
            }
        }

        /// <summary>
        /// Runs asynchronously and returns at once, giving callers nothing to wait on.
        /// </summary>
        internal void ProcessStackConfig()
        {
            _isCached = true;
            Task.Run(() =>
            {
                try
                {
                    Items.Clear();
                    var webClient = new WebClient();
                    var str = webClient.DownloadString(Location);
                    var xDoc = XDocument.Parse(str);                   

                    var stackConfigElement = xDoc.Element("stackconfig");
                    if (stackConfigElement != null)
                    {
                        Name = stackConfigElement.Attribute("name").Value; 
                        var stackDescElement = stackConfigElement.Element("description");
                        if (stackDescElement != null) { Description = stackDescElement.Value; }
                        Domain = stackConfigElement.Attribute("domain").Value;
                        StackDir = stackConfigElement.Attribute("stackdir").Value;
                        // The properties above raise nothing of their own, so the views are told here.
                        Refresh();

                        var subStacks = stackConfigElement.Elements("substack");
                        foreach (var subStack in subStacks)
                        {
                            var subStackDir = subStack.Attribute("dir")?.Value;
                            var subStackName = subStack.Attribute("name").Value;
                            
                            if (string.IsNullOrEmpty(subStackDir))
                            {
                                subStackDir = subStackName;
                            }

                            // The scheme and port are fixed to http and 80 whatever the scheme of
                            // Location.
                            var uriBuilder = new UriBuilder("http", Domain, 80, string.Format("{0}/{1}/", StackDir, subStackDir));

                            Execute.OnUIThread(() => Items.Add(new SubStackViewModel(_events, uriBuilder.Uri, subStackName)));
                        }
                    }

                    // The first section is activated only when the description yielded any.
                    if (Items.Any())
                    {
                        Execute.OnUIThread(() => ActivateItem(Items[0]));
                    }
                    

                    _isCached = true;
                }
                catch (Exception)
                {
                    _isCached = false;
                }
            });
        }

        public StackViewModel(IEventAggregator events, Uri location)
        {
            _events = events;
            Location = location;
            // The download starts as soon as the object is built; an activation before it ends
            // starts no second one.
            ProcessStackConfig();
        }
    }
}

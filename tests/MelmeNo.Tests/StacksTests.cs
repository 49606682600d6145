/*
 * The Stacks jobs through the view models: generating a collection, browsing one served by an
 * HttpListener on 127.0.0.1:80 (sections are fixed to http on port 80 at the domain), and the list
 * kept in Mono's file-backed registry. Dialogs come through a test IWindowManager that fills them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Caliburn.Micro;
using MelmeNo.Stacks.Utilities;
using MelmeNo.Stacks.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace MelmeNo.Tests
{
    /// <summary>Runs alone: the tests set the process-wide proxy and platform provider.</summary>
    [CollectionDefinition("Stacks", DisableParallelization = true)]
    public class StacksCollection { }

    /// <summary>
    /// Every test gets its own temp folder, served over HTTP by a background thread, and its own
    /// empty registry list. The constructor saves the user's "Stacks" value and the process-wide
    /// proxy and platform provider, and Dispose puts them back. xUnit builds a new instance per
    /// test, so this setup runs once per test.
    /// </summary>
    [Collection("Stacks")]
    public class StacksTests : IDisposable
    {
        /// <summary>
        /// Serve maps each request path onto _root, so Combos is answered from
        /// _root/combos/stackconfig.xml.
        /// </summary>
        private const string Site = "http://127.0.0.1/", Combos = Site + "combos/stackconfig.xml";
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly HttpListener _server = new HttpListener();
        /// <summary>
        /// Tests wait on these counts to know a download was answered. Reading a path that has not
        /// been requested yet throws KeyNotFoundException, which WaitFor treats as not yet.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _requests = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Written by the test thread and read by the Serve thread, hence volatile.
        /// </summary>
        private volatile bool _down;
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        private readonly IPlatformProvider _platform = PlatformProvider.Current;
        /// <summary>
        /// Holds the user's value, or null when there was none, so Dispose can restore exactly what
        /// was there.
        /// </summary>
        private readonly object _stored;
        private readonly EventAggregator _events = new EventAggregator();

        public StacksTests()
        {
            // The prefix must be registered and the listener started before the thread calls
            // GetContext.
            _server.Prefixes.Add(Site);
            _server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // Other hosts (the default location) go to this server as a proxy, which serves no such host.
            WebRequest.DefaultWebProxy = new WebProxy(Site, true);
            using (var key = Key())
            {
                _stored = key.GetValue("Stacks");
                // Passing false makes a missing value no error. With the value gone, a test starts
                // with an empty list unless Stacks writes locations.
                key.DeleteValue("Stacks", false);
            }
            // combos/one holds one combo file and combos/two holds none. No substack file exists
            // yet, so tests that need one generate it.
            Directory.CreateDirectory(Path.Combine(_root, "combos", "one"));
            Directory.CreateDirectory(Path.Combine(_root, "combos", "two"));
            File.WriteAllText(Path.Combine(_root, "combos", "one", "bnb.cmb"), "");
            WriteCombos("Combos");
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, which ends the Serve loop.
            _server.Close();
            WebRequest.DefaultWebProxy = _proxy;
            PlatformProvider.Current = _platform;
            using (var key = Key())
            {
                // A value that did not exist before the test is removed rather than left empty.
                if (_stored == null) key.DeleteValue("Stacks", false);
                else key.SetValue("Stacks", _stored, RegistryValueKind.MultiString);
            }
            Directory.Delete(_root, true);
        }

        /// <summary>Serves the files under _root (503 while down); counts each request once answered.</summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Any exception, including the one Close causes, ends the thread.
                try { context = _server.GetContext(); } catch (Exception) { return; }
                // For example, /combos/one/substack.xml maps to _root +
                // "/combos/one/substack.xml".
                var file = _root + context.Request.Url.AbsolutePath;
                // While down, every request gets 503, even for files that exist.
                context.Response.StatusCode = _down ? 503 : File.Exists(file) ? 200 : 404;
                if (context.Response.StatusCode == 200)
                {
                    var bytes = File.ReadAllBytes(file);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
                // The count rises only after Close has sent the response. A client can therefore
                // see its failure before the count changes, which the retry loop in the
                // unreachable-server test allows for.
                _requests.AddOrUpdate(context.Request.Url.AbsolutePath, 1, (path, count) => count + 1);
            }
        }

        /// <summary>
        /// The name parameter lets the refresh test rename the stack. Substack "one" has no dir
        /// attribute and "Two" has dir 'two'. The browse test expects them at combos/one/ and
        /// combos/two/.
        /// </summary>
        private void WriteCombos(string name) => File.WriteAllText(Path.Combine(_root, "combos", "stackconfig.xml"),
            $"<stackconfig name='{name}' domain='127.0.0.1' stackdir='combos'><description>Bread and butter</description>" +
            "<substack name='one'/><substack name='Two' dir='two'/></stackconfig>");

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 10 seconds.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(10); Thread.Sleep(20))
            {
                // A throwing condition, such as a null ActiveItem or a path not yet counted,
                // counts as false.
                try { if (condition()) return; } catch (Exception) { }
            }
            Assert.Fail("timed out");
        }

        /// <summary>
        /// Opens the key for writing and creates it when it is missing.
        /// </summary>
        private static RegistryKey Key() => Registry.CurrentUser.CreateSubKey(@"Software\MelmeNo");

        private static string[] Stored()
        {
            // Gives null when the value is absent.
            using (var key = Key()) return (string[])key.GetValue("Stacks");
        }

        private StacksViewModel Stacks(Action<object> user, params string[] stored)
        {
            // With no locations given, the value stays deleted, and the view model sees an empty
            // list.
            if (stored.Any())
                using (var key = Key()) key.SetValue("Stacks", stored, RegistryValueKind.MultiString);
            // The User constructor sets PlatformProvider.Current before the view model is built.
            return new StacksViewModel(new User(user), _events);
        }

        [Fact]
        public void GenerateWritesTheStackconfigAndEachSubfoldersDescriptionAsTheyAreRead()
        {
            // The callback fills the dialog and generates as a user would. The stored location
            // only keeps the list from being seeded with the default.
            var stacks = Stacks(dialog =>
            {
                var generate = (GenerateStackDialogViewModel)dialog;
                generate.RootFolder = Path.Combine(_root, "combos");
                generate.Name = "Generated";
                generate.Description = "Bread and butter";
                generate.Domain = "127.0.0.1";
                generate.StackDir = "combos";
                generate.Generate();
            }, Site + "a");
            stacks.GenerateStack();

            var stack = new StackViewModel(_events, new Uri(Combos));
            // ActiveItem is set once the stackconfig has been read and the first section
            // activated.
            WaitFor(() => stack.ActiveItem != null);
            Assert.Equal(new[] { "Generated", "Bread and butter" }, new[] { stack.Name, stack.Description });
            // Lowercase "two" shows the sections come from the generated config, which named them
            // from the folders, not from the "Two" that WriteCombos wrote.
            Assert.Equal(new[] { "one", "two" }, stack.Items.Select(section => section.DisplayName));
            Assert.All(stack.Items, section => Assert.True(File.Exists(Path.Combine(_root, "combos", section.DisplayName, StackGeneratorUtilities.SubStackFileName))));
        }

        [Fact]
        public void BrowseFillsTheStackAndOneSectionPerSubstackAndActivatesTheFirst()
        {
            // Gives section one a substack file that lists bnb.cmb.
            StackGeneratorUtilities.GenerateSubStack(new DirectoryInfo(Path.Combine(_root, "combos", "one")));
            var stack = new StackViewModel(_events, new Uri(Combos));
            // Activated at once, as the stacks conductor does, while the first download runs.
            ((IActivate)stack).Activate();
            WaitFor(() => stack.ActiveItem != null);

            Assert.Equal(new[] { "Combos", "Bread and butter", "127.0.0.1", "combos" }, new[] { stack.Name, stack.Description, stack.Domain, stack.StackDir });
            Assert.Equal(new[] { "one", "Two" }, stack.Items.Select(section => section.DisplayName));
            // Each section's location is Site + stackdir + the substack's folder.
            Assert.Equal(new[] { Site + "combos/one/", Site + "combos/two/" }, stack.Items.Select(section => section.Location.AbsoluteUri));
            Assert.Same(stack.Items[0], stack.ActiveItem);
            // Files are filled by the section's own later download.
            WaitFor(() => stack.ActiveItem.Files.Single() == "bnb.cmb");
            // Activating during the constructor's download must not start a second download.
            Assert.Equal(1, _requests["/combos/stackconfig.xml"]);
        }

        [Fact]
        public void UnreachableServerLeavesStackAndSectionUncachedSoTheNextActivationTriesAgain()
        {
            // Set before construction: the constructor's own download gets 503, with no activation
            // involved.
            _down = true;
            var stack = new StackViewModel(_events, new Uri(Combos));
            WaitFor(() => _requests["/combos/stackconfig.xml"] == 1);
            _down = false;
            // The failed download left nothing filled in.
            Assert.Null(stack.Name);

            // The failed download clears the flag just after it is answered; an activation then downloads again.
            WaitFor(() =>
            {
                // Caliburn.Micro ignores Activate on a screen that is already active, so the stack
                // is deactivated first.
                if (!stack.Items.Any()) { ((IDeactivate)stack).Deactivate(false); ((IActivate)stack).Activate(); }
                return _requests["/combos/stackconfig.xml"] == 2;
            });
            // substack.xml does not exist yet, so this request is answered 404, and Files stays
            // empty.
            WaitFor(() => _requests["/combos/one/substack.xml"] == 1);
            Assert.Equal("Combos", stack.Name);
            Assert.Empty(stack.Items[0].Files);

            StackGeneratorUtilities.GenerateSubStack(new DirectoryInfo(Path.Combine(_root, "combos", "one")));
            // Moving away and back activates section one again. Because its failed load was not
            // kept, it downloads the file generated just above.
            stack.ActivateItem(stack.Items[1]);
            stack.ActivateItem(stack.Items[0]);
            WaitFor(() => stack.Items[0].Files.Single() == "bnb.cmb");
        }

        [Fact]
        public void EmptyRegistryIsSeededWithTheDefaultLocation()
        {
            // A null callback: no dialog is expected here.
            var stacks = Stacks(null);

            Assert.Equal(new[] { "http://stackhost.example/stackconfig.xml" }, Stored());
            // The seeded value becomes the only item, which is also activated.
            Assert.Equal(Stored()[0], stacks.Items.Single().Location.AbsoluteUri);
            Assert.Same(stacks.Items[0], stacks.ActiveItem);
        }

        [Fact]
        public void AddAndDeleteRewriteTheStoredValueFromItems()
        {
            var stacks = Stacks(dialog =>
            {
                ((AddStackDialogViewModel)dialog).Location = Site + "c";
                ((AddStackDialogViewModel)dialog).Add();
            }, Site + "a", Site + "b");

            stacks.AddStack();
            // The stored value follows Items order, with the new location last.
            Assert.Equal(new[] { Site + "a", Site + "b", Site + "c" }, Stored());
            stacks.DeleteStack(stacks.Items[0]);
            Assert.Equal(new[] { Site + "b", Site + "c" }, Stored());
        }

        [Fact]
        public void CancelledDialogsChangeNothing()
        {
            // Each dialog is filled in and then cancelled, so ShowDialog returns what Cancel's
            // TryClose passed.
            var stacks = Stacks(dialog =>
            {
                if (dialog is AddStackDialogViewModel add) { add.Location = Site + "c"; add.Cancel(); }
                if (dialog is GenerateStackDialogViewModel generate) { generate.RootFolder = _root; generate.Cancel(); }
            }, Site + "a");

            stacks.AddStack();
            stacks.GenerateStack();
            Assert.Equal(new[] { Site + "a" }, Stored());
            Assert.Single(stacks.Items);
            // A generate that ran would have written a stackconfig into the chosen root folder.
            Assert.False(File.Exists(Path.Combine(_root, StackGeneratorUtilities.StackConfigFileName)));
        }

        [Fact]
        public void RefreshStackDownloadsAgain()
        {
            var stacks = Stacks(null, Combos);
            WaitFor(() => stacks.Items[0].Name == "Combos");

            var refreshed = false;
            // The handler looks for a PropertyChanged with an empty name, which Caliburn.Micro's
            // Refresh raises for all properties. The rename must already be visible when it fires.
            stacks.Items[0].PropertyChanged += (sender, e) => refreshed |= e.PropertyName == "" && stacks.Items[0].Name == "Renamed";
            WriteCombos("Renamed");
            stacks.RefreshStack(stacks.Items[0]);
            WaitFor(() => refreshed);
        }

        /// <summary>The window manager and platform: the user fills the dialog, and ShowDialog returns what TryClose passed.</summary>
        private class User : DefaultPlatformProvider, IPlatformProvider, IWindowManager
        {
            /// <summary>
            /// Invoked synchronously inside ShowDialog with the dialog view model.
            /// </summary>
            private readonly System.Action<object> _user;
            /// <summary>
            /// Kept across dialogs. When a callback closes nothing, ShowDialog returns the previous
            /// result, or null for the first dialog.
            /// </summary>
            private bool? _result;

            public User(System.Action<object> user)
            {
                _user = user;
                // Installing itself makes Caliburn.Micro's TryClose call the close action below
                // instead of closing a real view.
                PlatformProvider.Current = this;
            }

            /// <summary>
            /// Records the dialog result and ignores the views, since no view exists.
            /// </summary>
            System.Action IPlatformProvider.GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) => () => _result = dialogResult;

            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                _user(rootModel);
                return _result;
            }

            /// <summary>
            /// Any attempt to show a window or popup fails the test.
            /// </summary>
            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
            public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
        }
    }
}

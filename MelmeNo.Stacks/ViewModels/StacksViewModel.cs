/*
 * Keeps the list of collections in step with a multi-string value under the current user's
 * registry key. The constructor loads that value, seeding a single default location when it is
 * empty, and makes the first collection active. Adding and deleting change Items and then rewrite
 * the whole value from Items, so Items is the one source for what gets stored. Refresh hands off
 * to the collection's own background download, and generate writes description files for a chosen
 * folder and each of its immediate subfolders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using Microsoft.Win32;
using System.IO;

namespace MelmeNo.Stacks.ViewModels
{
    public class StacksViewModel : Conductor<StackViewModel>.Collection.OneActive
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; reading and writing both use CreateSubKey, so the key is
        /// created if it does not exist yet.
        /// </summary>
        private const string MelmeNoRegistryLocation = "Software\\MelmeNo";

        private readonly IEventAggregator _events;
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// Builds one StackViewModel per stored URI string, in stored order. A missing value is
        /// first written as an empty list, and an empty list is then replaced by the default
        /// location, so at least one entry is added whenever the key opens.
        /// </summary>
        private void ReadStacks()
        {
            var registryKey = Registry.CurrentUser.CreateSubKey(MelmeNoRegistryLocation);
            if (registryKey != null)
            {
                var stacks = (string[]) registryKey.GetValue("Stacks");
                if (stacks == null)
                {
                    stacks = new string[]{};
                    registryKey.SetValue("Stacks", stacks, RegistryValueKind.MultiString);
                }
                if (!stacks.Any())
                {
                    stacks = new []{"http://stackhost.example/stackconfig.xml"};
                    registryKey.SetValue("Stacks", stacks, RegistryValueKind.MultiString);
                }

                foreach (string stack in stacks)
                {
                    Items.Add(new StackViewModel(_events, new Uri(stack)));
                }

                registryKey.Close();   
            }
        }

        private void WriteStacks()
        {
            var registryKey = Registry.CurrentUser.CreateSubKey(MelmeNoRegistryLocation);
            if (registryKey != null)
            {
                // Overwrites the value with every item's absolute URI, so the order and any
                // duplicates in Items are stored as they stand.
                registryKey.SetValue("Stacks", Items.Select(stack => stack.Location.AbsoluteUri).ToArray(), RegistryValueKind.MultiString);
                registryKey.Close();      
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Makes the default view of Items show a new-item placeholder after the last
            // collection.
            var collectionView = (IEditableCollectionView)CollectionViewSource.GetDefaultView(Items);
            collectionView.NewItemPlaceholderPosition = System.ComponentModel.NewItemPlaceholderPosition.AtEnd;
        }

        public void AddStack()
        {
            var vm = new AddStackDialogViewModel();
            var result = _windowManager.ShowDialog(vm);
            if (result == true)
            {
                // new Uri throws on a string that is not an absolute URI, and that happens before
                // anything is added or stored.
                Items.Add(new StackViewModel(_events, new Uri(vm.Location)));
                WriteStacks();
            }
        }

        public StacksViewModel(IWindowManager windowManager, IEventAggregator events)
        {
            _windowManager = windowManager;
            _events = events;
            ReadStacks();
            // Runs after ReadStacks so that Items holds the loaded entries; the first of them
            // becomes the active collection.
            ActivateItem(Items.First());
        }

        public void DeleteStack(StackViewModel stackViewModel)
        {
            Items.Remove(stackViewModel);
            WriteStacks();
        }

        public void RefreshStack(StackViewModel stackViewModel)
        {
            // Starts a fresh background download and returns before the sections are rebuilt.
            stackViewModel.ProcessStackConfig();
        }

        public void GenerateStack()
        {
            var vm = new GenerateStackDialogViewModel();
            var result = _windowManager.ShowDialog(vm);
            if (result == true)
            {
                try
                {                    
                    var rootDirectory = new DirectoryInfo(vm.RootFolder);
                    if (rootDirectory.Exists)
                    {
                        // Only the immediate subfolders are used: the top-level file is written
                        // from this list, and then each subfolder gets its own file.
                        var subdirectories = rootDirectory.GetDirectories();
                        Utilities.StackGeneratorUtilities.GenerateStackConfigurationFile(vm, subdirectories);

                        foreach (var subdirectory in subdirectories)
                        {
                            Utilities.StackGeneratorUtilities.GenerateSubStack(subdirectory);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while generating is only written to the console.
                    Console.WriteLine("Unabled to generate the stack {0}", e.Message);   
                }
            }
        }
        
    }
}

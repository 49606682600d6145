/*
 * Caliburn.Micro start-up: registers the window manager and the event aggregator, lets the view
 * locator look in the module assemblies, and shows the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using MelmeNo.Stacks.ViewModels;
using MelmeNo.TrainingRoom.ViewModels;
using MelmeNo.ViewModels;

namespace MelmeNo
{
    public class Bootstrapper : BootstrapperBase
    {
        /// <summary>
        /// Container behind GetInstance, GetAllInstances and BuildUp; Configure fills it before
        /// anything is resolved.
        /// </summary>
        private readonly SimpleContainer _container = new SimpleContainer();

        public Bootstrapper()
        {
            // Initialize starts Caliburn.Micro, which calls Configure and SelectAssemblies before
            // OnStartup runs.
            Initialize();
        }

        protected override void Configure()
        {
            // Singletons, so the shell and both of its tabs share one window manager and one event
            // aggregator.
            _container.Singleton<IWindowManager, WindowManager>();
            _container.Singleton<IEventAggregator, EventAggregator>();
            // Each request builds a new ShellViewModel and fills its constructor from the
            // singletons above.
            _container.PerRequest<ShellViewModel>();
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            // The view locator searches only these assemblies, so the training room and stacks
            // views are found in their module assemblies.
            return new[] { typeof(Bootstrapper).Assembly, typeof(TrainingRoomViewModel).Assembly, typeof(StacksViewModel).Assembly };
        }

        protected override object GetInstance(Type service, string key)
        {
            return _container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Resolves the shell from the container and shows it as the main window.
            DisplayRootViewFor<ShellViewModel>();
        }
    }
}

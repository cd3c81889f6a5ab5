using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.AppStartup
{
    /// <summary>
    /// Composes the program's parts (MEF), hands Caliburn's IoC to the container, then runs the
    /// start-up steps in order.
    /// </summary>
    public sealed class Bootstrapper : IDisposable
    {
        CompositionContainer container;

        /// <summary>
        /// The parts of the program's assembly and of GitHub.UI, with the shared values that no part
        /// exports: the event aggregator and the message bus.
        /// </summary>
        public static CompositionContainer CreateContainer()
        {
            var container = new CompositionContainer(CreateCatalog(),
                CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);

            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue<IMessageBus>(MessageBus.Current);
            container.Compose(batch);
            return container;
        }

        /// <summary>
        /// Built from the types that load: a type that needs a library the machine lacks (WPF where
        /// there is none), to load or to read its members, is left out instead of failing the whole
        /// assembly.
        /// </summary>
        public static ComposablePartCatalog CreateCatalog()
        {
            var assemblies = new[] { typeof(Bootstrapper).Assembly, typeof(GitHub.UI.Octicon).Assembly };
            return new AggregateCatalog(assemblies.SelectMany(LoadableTypes).Select(ReadPart).Where(x => x != null));
        }

        public void Start()
        {
            container = CreateContainer();

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = service => container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
            IoC.BuildUp = instance => container.SatisfyImportsOnce(instance);

            var startupManager = container.GetExportedValue<IStartupManager>();
            startupManager.StartCrashManager();
            startupManager.StartUsageTracker();
            startupManager.HandleCommandLine();
            startupManager.LogStartup();
            startupManager.InstallUrlProtocolHandler();
            startupManager.InstallShortcuts();
            startupManager.RegisterForApplicationRecovery();
            startupManager.PrepareUserSettings();
            startupManager.PrepareUserInterface();
            startupManager.PreloadImageCaches();
            startupManager.RegisterViewLocator();
            startupManager.InstallSystemDerivedCertificateBundle();
            startupManager.CleanupDeletedDirectories();
            startupManager.StartWelcomeSequence();
        }

        object GetInstance(Type service, string key)
        {
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            var instance = container.GetExportedValues<object>(contract).FirstOrDefault();
            if (instance == null)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Could not locate any instances of contract {0}.", contract));
            return instance;
        }

        static ComposablePartCatalog ReadPart(Type type)
        {
            var catalog = new TypeCatalog(type);
            try
            {
                // Reading the exports and imports reads every member that could carry one.
                var definitions = catalog.Parts.Sum(x => x.ExportDefinitions.Count() + x.ImportDefinitions.Count());
                return definitions > 0 ? catalog : null;
            }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is TypeLoadException)
            {
                return null;
            }
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null);
            }
        }

        /// <summary>
        /// Disposes the parts, the start-up manager among them.
        /// </summary>
        public void Dispose()
        {
            if (container != null)
                container.Dispose();
        }
    }
}

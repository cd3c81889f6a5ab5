/*
 * Holds the application-wide services the container supplies and forwards every other service
 * request to the given provider. The git client and feature preview are wrapped in Lazy, so
 * building this object does not build them. CanCreate is true only when the provider also
 * implements IObjectCreator and that creator accepts the type.
 */
using System;
using System.ComponentModel.Composition;
using System.Deployment.Application;
using System.Diagnostics;
using Caliburn.Micro;
using GitHub.Exports;
using GitHub.Helpers;
using GitHub.IO;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The app-wide services; everything else is handed out through the service provider, which
    /// takes interfaces and importing classes from the container.
    /// </summary>
    [Export(typeof(IAppContext))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AppContext : IAppContext
    {
        readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Each service is created when its property is first read, and later reads return that
        /// same value.
        /// </summary>
        readonly Lazy<IGitClient> gitClient;
        readonly Lazy<IFeaturePreview> featurePreview;

        [ImportingConstructor]
        public AppContext(
            IServiceProvider serviceProvider,
            IEventAggregator events,
            IOperatingSystem operatingSystem,
            Lazy<IGitClient> gitClient,
            Lazy<IFeaturePreview> featurePreview)
        {
            Ensure.ArgumentNotNull(serviceProvider, "serviceProvider");
            Ensure.ArgumentNotNull(events, "events");
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(gitClient, "gitClient");
            Ensure.ArgumentNotNull(featurePreview, "featurePreview");

            this.serviceProvider = serviceProvider;
            this.gitClient = gitClient;
            this.featurePreview = featurePreview;
            Events = events;
            OperatingSystem = operatingSystem;
        }

        public IEventAggregator Events { get; private set; }

        public IGitClient GitClient
        {
            get { return gitClient.Value; }
        }

        public IOperatingSystem OperatingSystem { get; private set; }

        public IFeaturePreview FeaturePreview
        {
            get { return featurePreview.Value; }
        }

        public bool IsDebuggerAttached
        {
            // Read on every access, so it also reflects a debugger attached after startup.
            get { return Debugger.IsAttached; }
        }

        /// <summary>
        /// The address of the deployment manifest when the program was installed with ClickOnce;
        /// null otherwise.
        /// </summary>
        public Uri ActivationUri
        {
            get
            {
                // CurrentDeployment throws outside a ClickOnce deployment, so this check must come
                // first.
                if (!ApplicationDeployment.IsNetworkDeployed)
                    return null;

                var deployment = ApplicationDeployment.CurrentDeployment;
                // ActivationUri can be null, for instance when the program was not started from a
                // URL, and the update location is returned in that case.
                return deployment.ActivationUri ?? deployment.UpdateLocation;
            }
        }

        public object GetService(Type serviceType)
        {
            return serviceProvider.GetService(serviceType);
        }

        public bool CanCreate(Type type)
        {
            var creator = serviceProvider as IObjectCreator;
            // A provider without IObjectCreator gives false instead of throwing.
            return creator != null && creator.CanCreate(type);
        }
    }
}

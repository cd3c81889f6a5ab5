using System;
using System.Diagnostics.CodeAnalysis;
using Caliburn.Micro;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    /// <summary>
    /// An app context with no services: every lookup gives null and nothing can be created.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AppContextDesigner : IAppContext
    {
        public IEventAggregator Events { get; set; }
        public IGitClient GitClient { get; set; }
        public IOperatingSystem OperatingSystem { get; set; }
        public IFeaturePreview FeaturePreview { get; set; }
        public bool IsDebuggerAttached { get; set; }
        public Uri ActivationUri { get; set; }

        public object GetService(Type serviceType)
        {
            return null;
        }

        public bool CanCreate(Type type)
        {
            return false;
        }
    }
}

/*
 * Application-wide services for view models: event aggregator, Git client, operating system,
 * feature previews, debugger state and the activation URI, on top of object creation.
 */
using System;
using Caliburn.Micro;
using GitHub.Exports;
using GitHub.Helpers;
using GitHub.IO;

namespace GitHub.ViewModels
{
    public interface IAppContext : IObjectCreator
    {
        IEventAggregator Events { get; }
        IGitClient GitClient { get; }
        IOperatingSystem OperatingSystem { get; }
        IFeaturePreview FeaturePreview { get; }
        bool IsDebuggerAttached { get; }
        Uri ActivationUri { get; }
    }
}

/*
 * Dashboard tile for one repository model. Each action is a separate command: clone, pin, open,
 * clone to, browser, explorer, shell and stop tracking.
 */
using System.Reactive;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IDashboardRepositoryTileViewModel
    {
        IRepositoryModel Model { get; }
        /// <summary>
        /// Each action is a non-generic ReactiveCommand, so bindings get no typed result from it.
        /// </summary>
        ReactiveCommand Clone { get; }
        ReactiveCommand Pin { get; }
        ReactiveCommand Open { get; }
        ReactiveCommand CloneTo { get; }
        ReactiveCommand OpenInBrowser { get; }
        ReactiveCommand OpenInExplorer { get; }
        ReactiveCommand OpenShell { get; }
        ReactiveCommand StopTracking { get; }
    }
}

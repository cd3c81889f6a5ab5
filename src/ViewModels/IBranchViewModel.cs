/*
 * Display wrapper for one branch: its model, group, name, activity text with a timestamp, and
 * whether it is current.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GitHub.Helpers;
using System.Reactive.Linq;
using System.Reactive;
using GitHub.Extensions;
using GitHub.Models;
using ReactiveUI;
using Splat;
using GitHub.Services;

namespace GitHub.ViewModels
{
    public interface IBranchViewModel : IReactiveNotifyPropertyChanged
    {
        IBranchModel Model { get; }
        BranchGroup Group { get; }
        string DisplayName { get; }
        string ActivityTime { get; }
        /// <summary>
        /// Timestamp holds the DateTimeOffset value, next to the ActivityTime string.
        /// </summary>
        DateTimeOffset Timestamp { get; }
        bool IsCurrent { get; }
    }
}

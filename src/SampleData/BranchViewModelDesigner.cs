/*
 * Design-time sample of a branch view model: every IBranchViewModel member is a plain settable
 * auto-property with no default beyond the type's own and no change notification.
 */
using System;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.SampleData
{
    public class BranchViewModelDesigner : ReactiveObject, IBranchViewModel
    {
        public IBranchModel Model { get; set; }
        public BranchGroup Group { get; set; }
        public string DisplayName { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string ActivityTime { get; set; }
        public bool IsCurrent { get; set; }
    }
}

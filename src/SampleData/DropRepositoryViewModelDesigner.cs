/*
 * Fixed design-time values for the drop area, showing a folder being dragged in with the help text
 * visible. Every getter returns a constant, and the only setter discards its value.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using GitHub.Models;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.SampleData
{
#pragma warning disable 0067
    public class DropRepositoryViewModelDesigner : IDropRepositoryViewModel
    {
        public bool IsAnticipatingDrop
        {
            get { return true; }
            // Assignments are ignored, so the drop area always reads as anticipating.
            set { }
        }

        public bool IsShowingDragInReposHelp
        {
            get { return true; }
        }

        public string RepositoryToCloneName
        {
            // A long constant name, useful for seeing how the layout handles long text.
            get { return "this-is-a-ridiculously-long-repository-name"; }
        }

        public bool IsDroppingFolder
        {
            get { return true; }
        }

        public bool IsDroppingRepository
        {
            get { return false; }
        }

        public bool IsDroppingUrl
        {
            get { return false; }
        }

        public IObservable<bool> CanDrop(DragEventArgs dragEventArgs)
        {
            // Emits true once and completes, whatever the drag data.
            return Observable.Return(true);
        }

        public void OnDrop(DragEventArgs dragEventArgs)
        {
        }
    }
#pragma warning restore 0067
}

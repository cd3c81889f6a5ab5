/*
 * Design-time IChangesViewModel that fills NewCommit and History with designer view models and
 * sets ShowCommitList to true. Its commands are never assigned here.
 */
namespace GitHub.SampleData
{
    using GitHub.Models;
    using GitHub.ViewModels;
    using ReactiveUI;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This type is excluded from coverage reports.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ChangesViewModelDesigner : ReactiveObject, IChangesViewModel
    {
        public ChangesViewModelDesigner()
        {
            NewCommit = new NewCommitViewModelDesigner();
            History = new HistoryViewModelDesigner();
            ShowCommitList = true;
        }
        public ReactiveCommand<System.Reactive.Unit> Refresh { get; private set; }
        public IReactiveCommand<System.Reactive.Unit> LoadMoreCommits { get; set; }

        public IHistoryViewModel History { get; set; }
        public INewCommitViewModel NewCommit { get; set; }
        public ReactiveCommand<System.Reactive.Unit> ShowNewCommitView { get; set; }
        public bool ShowCommitList { get; set; }
    }
}

using System;
using System.Reactive;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The main window's view model: the modal and login shell, the progress dialog and whether the
    /// main content takes input, and the screens the menus open.
    /// </summary>
    public interface IShellViewModel : ILoginShell
    {
        bool MainContentEnabled { get; }
        IProgressViewModel ProgressDialog { get; }
        bool IsPreRequisitesLoaded { get; }
        bool ModalViewCanCancel { get; }
        ReactiveCommand<object> CancelModalViewCommand { get; }
        ReactiveCommand<object> ShowSoftwareUpdate { get; }
        void ShowDashboard();
        void ShowOptions();
        void ShowAbout();
        void ShowScanForRepos(IOptionsViewModel options);
        IObservable<Unit> EnsureGitIsExtracted();
        IObservable<Unit> AddTutorialRepository();
    }
}

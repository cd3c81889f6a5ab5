/*
 * Sample shell whose navigation and modal methods return without effect and whose properties start
 * at their defaults. Three methods differ. EnsureGitIsExtracted returns null instead of an
 * observable. AddTutorialRepository returns an observable that emits Unit.Default once and
 * completes. ShowRepository throws NotImplementedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Akavache;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using GitHub.Extensions;
using System.Windows.Threading;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class ShellViewModelDesigner : ReactiveObject, IShellViewModel
    {
        public Caliburn.Micro.IScreen ActiveItem { get; set; }

        public ReactiveCommand<object> CreateGistFromClipboardContent { get; set; }

        public void ShowModalView(IModalScreen viewModel)
        {
        }

        public void HideModalView()
        {
        }

        public IModalScreen ModalActiveItemViewModel { get; set; }

        public void ShowLoginView()
        {
        }

        /// <summary>
        /// The result is null, not an empty observable, so code that subscribes to or chains on it
        /// has to check for null first.
        /// </summary>
        public IObservable<Unit> EnsureGitIsExtracted()
        {
            return null;
        }

        public void ActivateItem(Caliburn.Micro.IScreen screen)
        {
        }

        public void ShowScanForRepos(IOptionsViewModel options)
        {
        }

        public void ShowOptions()
        {
        }

        public void ShowAbout()
        {
        }

        public void ShowDashboard()
        {
        }

        public void ShowPrevious()
        {
        }

        public object Avatar { get; set; }

        public bool IsLoggedIn { get; set; }

        public string Login { get; set; }

        public bool MainContentEnabled { get; set; }

        public bool ModalViewCanCancel { get; private set; }

        public ReactiveCommand<object> ShowSoftwareUpdate { get; private set; }

        public ReactiveCommand<object> CancelModalViewCommand { get; private set; }

        public bool IsPreRequisitesLoaded { get; private set; }

        public IProgressViewModel ProgressDialog { get; set; }

        public object ModalActiveItem { get; set; }

        public bool ModalItemShowing { get; set; }

        public void ShowCurrentUser()
        {
        }

        /// <summary>
        /// Throws with a message instead of navigating, unlike the other Show methods, which simply
        /// return.
        /// </summary>
        public void ShowRepository(IRepositoryModel repo)
        {
            throw new NotImplementedException("new dashboard");
        }

        /// <summary>
        /// Observable.Return emits Unit.Default on subscription and then completes, so a subscriber
        /// gets exactly one value and finishes immediately.
        /// </summary>
        public IObservable<Unit> AddTutorialRepository()
        {
            return Observable.Return(Unit.Default);
        }
    }
}

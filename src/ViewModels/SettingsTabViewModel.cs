/*
 * Base for a settings tab. A subclass shows RepositorySettings in UpdateView and persists them in
 * SaveSettings, while RefreshSettings wraps the view update with IsLoading so a view can reflect
 * progress.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Observables are automatically disposed OnComplete")]
    public abstract class SettingsTabViewModel : ReactiveObject
    {
        /// <summary>
        /// Kept for subclasses to read and save settings through.
        /// </summary>
        protected IRepositoryModel Repository;
        protected IGitClient GitClient;

        protected SettingsTabViewModel(IRepositoryModel repository, IGitClient gitClient, ReactiveCommand<Unit> closeSettings)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(gitClient, "gitClient");
            Ensure.ArgumentNotNull(closeSettings, "closeSettings");

            Repository = repository;
            GitClient = gitClient;
        }

        protected abstract IObservable<Unit> UpdateView(RepositorySettings settings);

        public abstract IObservable<Unit> SaveSettings();

        bool isLoading;

        public bool IsLoading
        {
            get { return isLoading; }
            private set { this.RaiseAndSetIfChanged(ref isLoading, value); }
        }

        public IObservable<Unit> RefreshSettings(RepositorySettings repositorySettings)
        {
            // Sets IsLoading to true, runs the subclass UpdateView, and then moves to the main
            // thread scheduler before clearing IsLoading, so the property change ending the load
            // is raised there. Nothing happens until the returned observable is subscribed.
            return SetIsLoading(true)
                .ContinueAfter(() => UpdateView(repositorySettings))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ContinueAfter(() => SetIsLoading(false));
        }

        IObservable<Unit> SetIsLoading(bool loading)
        {
            // Defer delays the assignment until subscription; without it, building the chain in
            // RefreshSettings would set IsLoading true and then false immediately, before any
            // update ran.
            return Observable.Defer(() =>
            {
                IsLoading = loading;
                return Observable.Return(Unit.Default);
            });
        }
    }
}

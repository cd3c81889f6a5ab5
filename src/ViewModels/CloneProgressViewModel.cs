/*
 * Exposes a repository model's cloning progress value, progress text and name as read-only
 * bindable properties, each kept in step with the model by a ReactiveUI chain built once in the
 * constructor. The chains observe paths through Model, so they follow changes to Model's own
 * properties and to the Model property itself. ShowProgressText is derived from the same text
 * stream as CloneProgressText. An options menu built from the shell is exposed alongside, and
 * Dispose clears Model.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class CloneProgressViewModel : ReactiveObject, ICloneProgressViewModel, IDisposable
    {
        IRepositoryModel _model;

        readonly ObservableAsPropertyHelper<int> _cloneProgressValue;
        readonly ObservableAsPropertyHelper<string> _cloneProgressText;
        readonly ObservableAsPropertyHelper<string> _repositoryName;
        readonly ObservableAsPropertyHelper<bool> _showProgressText; 

        public IRepositoryModel Model
        {
            get { return _model; }
            private set { this.RaiseAndSetIfChanged(ref _model, value); }
        }

        public int CloneProgressValue { get { return _cloneProgressValue.Value; } }
        public string CloneProgressText { get { return _cloneProgressText.Value; } }
        public string RepositoryName { get { return _repositoryName.Value; } }
        public bool ShowProgressText { get { return _showProgressText.Value; } }

        OptionsMenu optionsMenuViewModel;
        public OptionsMenu OptionsMenuViewModel
        {
            get { return optionsMenuViewModel; }
            private set { this.RaiseAndSetIfChanged(ref optionsMenuViewModel, value); }
        }

        public CloneProgressViewModel(IRepositoryModel repository, IShellViewModel shell)
        {
            // Model is assigned before the chains below are built, so they start from this
            // repository's values.
            Model = repository;

            // CloneProgressValue reports 0 until the chain delivers a value.
            _cloneProgressValue = this.WhenAny(x => x.Model.CloningProgressValue, x => x.Value)
                .ToProperty(this, x => x.CloneProgressValue, 0);

            _cloneProgressText = this.WhenAny(x => x.Model.CloningProgressText, x => x.Value)
                .ToProperty(this, x => x.CloneProgressText);

            // A second chain over the same text: for example, "Receiving objects" gives true,
            // while null or "" gives false.
            _showProgressText = this.WhenAny(x => x.Model.CloningProgressText, x => x.Value)
                .Select(x => !string.IsNullOrEmpty(x))
                .ToProperty(this, x => x.ShowProgressText, false);

            _repositoryName = this.WhenAny(x => x.Model.Name, x => x.Value)
                .ToProperty(this, x => x.RepositoryName);

            OptionsMenuViewModel = new OptionsMenu(shell);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through the setter raises a change notification that the path observations
                // above receive.
                Model = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // This is the standard dispose pattern; no finalizer needs to run once Dispose(true)
            // has run.
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Builds or refreshes the view model for a file diff. The file-based overloads load a model
 * through the diff model factory, move to the main thread, and then first offer the model to the
 * current view model. If that view model's TryUpdateModel accepts the model, it is kept; otherwise
 * a new one is chosen by the model's interface type. Services that only some view models need
 * (process starter, browser, usage tracker) are held here and passed only to those kinds. LFS view
 * models receive this factory itself.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [Export(typeof(IDiffViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "MEF")]
    public class DiffViewModelFactory : IDiffViewModelFactory
    {
        private readonly IDiffModelFactory diffModelFactory;
        private readonly IProcessStarter processStarter;
        private readonly IBrowser browser;
        private readonly IUsageTracker usageTracker;

        [ImportingConstructor]
        public DiffViewModelFactory(IDiffModelFactory diffModelFactory, IProcessStarter processStarter, IBrowser browser, IUsageTracker usageTracker)
        {
            Ensure.ArgumentNotNull(diffModelFactory, nameof(diffModelFactory));
            Ensure.ArgumentNotNull(processStarter, nameof(processStarter));
            Ensure.ArgumentNotNull(browser, nameof(browser));
            this.diffModelFactory = diffModelFactory;
            this.processStarter = processStarter;
            this.browser = browser;
            // usageTracker is stored without a check and is used only when an LFS view model is
            // created.
            this.usageTracker = usageTracker;
        }

        public IObservable<IDiffViewModel> CreateOrUpdateViewModel(UncommittedFile uncommittedFile, IDiffViewModel currentViewModel)
        {
            // Loading runs on the task pool, so results are moved to the main thread before view
            // models are created or updated.
            return diffModelFactory.LoadDiff(uncommittedFile)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(diffModel => CreateOrUpdateViewModel(diffModel, currentViewModel));
        }

        public IObservable<IDiffViewModel> CreateOrUpdateViewModel(CommittedFile committedFile, IDiffViewModel currentViewModel)
        {
            return diffModelFactory.LoadDiff(committedFile)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(diffModel => CreateOrUpdateViewModel(diffModel, currentViewModel));
        }

        public IDiffViewModel CreateViewModel(IFileDiff diffModel)
        {
            // Passing null for the current view model means a new view model is always built.
            return CreateOrUpdateViewModel(diffModel, null);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "This is intended to be the public method.")]
        private IDiffViewModel CreateOrUpdateViewModel(IFileDiff diffModel, IDiffViewModel currentViewModel)
        {
            Ensure.ArgumentNotNull(diffModel, nameof(diffModel));
            // Reusing the existing view model keeps its identity, and so any bindings to it, when
            // it can take the new model.
            if (currentViewModel != null && currentViewModel.TryUpdateModel(diffModel))
            {
                return currentViewModel;
            }

            // The first interface that matches wins, so the order matters for a model that
            // implements several. For example, a model that is both ITextFileDiff and
            // IEmptyFileDiff gets a text view model.
            var viewModel =
                 IfType<ITextFileDiff>(diffModel, CreateTextDiffViewModel)
              ?? IfType<IBlobFileDiff>(diffModel, CreateBlobDiffViewModel)
              ?? IfType<IGitLfsDiff>(diffModel, CreateGitLfsDiffViewModel)
              ?? IfType<IImageFileDiff>(diffModel, CreateImageDiffViewModel)
              ?? IfType<IEmptyFileDiff>(diffModel, CreateEmptyDiffViewModel)
              ?? IfType<IErrorFileDiff>(diffModel, CreateErrorDiffViewModel);

            // No interface matched, so the exception names the concrete model type.
            if (viewModel == null)
                throw new ArgumentException("Unknown diff type: " + diffModel.GetType().Name);

            return viewModel;
        }

        private static ITextDiffViewModel CreateTextDiffViewModel(ITextFileDiff diff)
        {
            // Uncommitted text diffs get their own view model type; committed ones get
            // TextDiffViewModel.
            if (!diff.IsCommitted)
            {
                ITextDiffViewModel uncommitedText = new UncommittedTextDiffViewModel(diff);
                return uncommitedText;
            }
            return new TextDiffViewModel(diff);
        }

        private IBlobDiffViewModel CreateBlobDiffViewModel(IBlobFileDiff diff)
        {
            return new BlobDiffViewModel(diff, processStarter);
        }

        private IGitLfsDiffViewModel CreateGitLfsDiffViewModel(IGitLfsDiff diff)
        {
            // The count rises each time a new LFS view model is built, not when an existing one
            // takes an update.
            usageTracker.IncrementLfsDiffCount();
            return new GitLfsDiffViewModel(diff, this);
        }

        private static IImageDiffViewModel CreateImageDiffViewModel(IImageFileDiff diff)
        {
            return new ImageDiffViewModel(diff);
        }

        private static IEmptyDiffViewModel CreateEmptyDiffViewModel(IEmptyFileDiff diff)
        {
            return new EmptyDiffViewModel(diff);
        }

        private IDiffViewModel CreateErrorDiffViewModel(IErrorFileDiff diff)
        {
            return new ErrorDiffViewModel(diff, browser);
        }

        private static IDiffViewModel IfType<T>(IFileDiff obj, Func<T, IDiffViewModel> factory) where T : class
        {
            // The as cast gives null for a model that is not T, so the ?? chain moves on to the
            // next candidate.
            var typed = obj as T;
            return typed == null ? null : factory.Invoke(typed);
        }
    }
}

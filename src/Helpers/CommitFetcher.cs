/*
 * Builds commit view models. GetCommitWithSha fetches one commit by sha over a concurrent
 * repository connection, wraps it through CreateCommitViewModel and delivers it on the UI
 * scheduler. The public CreateCommitViewModel looks up the avatar provider for the repository,
 * then hands it, together with the injected forklift and inline text provider, to a new
 * CommitViewModel.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Helpers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommitFetcher))]
    public class CommitFetcher : ICommitFetcher
    {
        readonly ICommittedFileForklift committedFileForklift;
        readonly IHostAvatarProvider hostAvatar;
        readonly IInlineTextProvider inlineTextProvider;

        [ImportingConstructor]
        public CommitFetcher(ICommittedFileForklift committedFileForklift, IHostAvatarProvider hostAvatar, IInlineTextProvider inlineTextProvider)
        {
            Ensure.ArgumentNotNull(committedFileForklift, "committedFileLoader");
            Ensure.ArgumentNotNull(hostAvatar, "hostAvatar");
            Ensure.ArgumentNotNull(inlineTextProvider, "inlineTextProvider");

            this.committedFileForklift = committedFileForklift;
            this.hostAvatar = hostAvatar;
            this.inlineTextProvider = inlineTextProvider;
        }

        public IObservable<ICommitViewModel> GetCommitWithSha(IRepositoryModel repository, Sha sha)
        {
            // ObserveOn comes last, so the fetch and the view model construction run off the main
            // thread and only the delivery to subscribers moves onto RxApp.MainThreadScheduler.
            return repository.CreateConcurrentConnection(conn => conn.GetCommit(sha))
                .Select(commit => CreateCommitViewModel(repository, commit))
                .WhereNotNull()
                .ObserveOn(RxApp.MainThreadScheduler);
        }

        public ICommitViewModel CreateCommitViewModel(IRepositoryModel model, ICommitModel commit)
        {
            // The avatar provider is looked up on every call rather than stored, so each
            // repository gets its own provider.
            var avatar = hostAvatar.Get(model);
            return CreateCommitViewModel(model, commit, avatar);
        }

        ICommitViewModel CreateCommitViewModel(IRepositoryModel repository, ICommitModel model, IAvatarProvider avatarProvider)
        {
            return new CommitViewModel(repository, model, committedFileForklift, avatarProvider, inlineTextProvider);
        }
    }
}

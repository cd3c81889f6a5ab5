using System;
using System.Reactive;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Primitives;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// A clone on disk that no host knows about (yet), as the older repository lists keep it:
    /// indexed by its working directory and by owner/name.
    /// </summary>
    public class NonGitHubRepositoryModel : RepositoryModel, IIndexable<string, string>
    {
        bool isPinned;

        public NonGitHubRepositoryModel(IAppContext appContext)
            : base(appContext)
        {
        }

        public bool IsPinned
        {
            get { return isPinned; }
            set { this.RaiseAndSetIfChanged(ref isPinned, value); }
        }

        public string Index
        {
            get { return LocalWorkingDirectory; }
        }

        public string Index2
        {
            get { return string.IsNullOrEmpty(Owner) ? null : NameWithOwner; }
        }

        /// <summary>
        /// Takes in another model of the same clone.
        /// </summary>
        public void Merge(NonGitHubRepositoryModel other)
        {
            Ensure.ArgumentNotNull(other, nameof(other));

            Update(other).Subscribe();
            IsPinned |= other.IsPinned;
            IsSelected |= other.IsSelected;
        }

        /// <summary>
        /// Makes the repository just created on the host this clone's origin.
        /// </summary>
        public IObservable<Unit> UpdateRemoteOrigin(GitHubRepository gitHubRepository)
        {
            Ensure.ArgumentNotNull(gitHubRepository, nameof(gitHubRepository));

            CloneUrl = gitHubRepository.CloneUrl;
            return GitClient.SetRemoteOriginUrl(this, CloneUrl);
        }
    }
}

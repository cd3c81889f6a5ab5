/*
 * Presents one repository as a tile for a given account, deriving its display values from a
 * repository model. The constructor builds reactive pipelines off Model, so replacing the model
 * through Update makes the derived properties recompute. HasLocalClone is not derived from the
 * model; it changes only when RefreshHasLocalCloneCommand executes, which checks the tracked
 * repositories for a match.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.UI;
using Octokit;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class BrowseRepositoriesRepositoryTileViewModel : ReactiveObject, IBrowseRepositoriesRepositoryTileViewModel
    {
        IAccount _account;
        Api.GitHubRepository _model;

        readonly ObservableAsPropertyHelper<int> _id;
        readonly ObservableAsPropertyHelper<string> _name;
        readonly ObservableAsPropertyHelper<string> _nameWithOwner;
        bool _hasLocalClone;
        readonly ObservableAsPropertyHelper<Uri> _webPageUrl;
        readonly ObservableAsPropertyHelper<Octicon> _icon;

        public IAccount Account
        {
            get { return _account; }
            private set { this.RaiseAndSetIfChanged(ref _account, value); }
        }

        public Api.GitHubRepository Model
        {
            get { return _model; }
            private set { this.RaiseAndSetIfChanged(ref _model, value); }
        }

        public int Id
        {
            get { return _id.Value; }
        }

        public string Name
        {
            get { return _name.Value; }
        }

        public string NameWithOwner
        {
            get { return _nameWithOwner.Value; }
        }

        public bool HasLocalClone
        {
            get { return _hasLocalClone; }
            private set { this.RaiseAndSetIfChanged(ref _hasLocalClone, value); }
        }

        public ReactiveCommand<object> RefreshHasLocalCloneCommand
        {
            get; private set;
        }

        public Uri WebPageUrl
        {
            get { return _webPageUrl.Value; }
        }

        public Octicon Icon
        {
            get { return _icon.Value; }
        }

        public BrowseRepositoriesRepositoryTileViewModel(ITrackedRepositories trackedRepositories, IAccount account, Api.GitHubRepository model)
        {
            Ensure.ArgumentNotNull(trackedRepositories, "trackedRepositories");
            Ensure.ArgumentNotNull(account, "account");
            Ensure.ArgumentNotNull(model, "model");

            Account = account;
            Model = model;

            // The immediate scheduler makes Id, Name, NameWithOwner and Icon hold values as soon
            // as the constructor returns, whereas WebPageUrl uses the default scheduler and may
            // receive its value later.
            _id = this.WhenAny(x => x.Model.Id, x => x.Value)
                .ToProperty(this, x => x.Id, scheduler: Scheduler.Immediate);

            // The owner prefix is dropped when it equals the account's login: with login "dev",
            // owner "dev" and name "app" the result is "app", but owner "team" gives "team/app".
            _name = this.WhenAny(x => x.Model.Name, x => x.Model.Owner.Login, (name, owner) => ToRepositoryName(account.Login, owner.Value, name.Value))
                .ToProperty(this, x => x.Name, scheduler: Scheduler.Immediate);

            _nameWithOwner = this.WhenAny(x => x.Model.Name, x => x.Model.Owner, (name, owner) => ToNameWithOwner(name.Value, owner.Value))
                .ToProperty(this, x => x.NameWithOwner, scheduler: Scheduler.Immediate);

            // Private takes precedence over fork, so a private fork shows the lock icon.
            _icon = this.WhenAny(x => x.Model.Private, x => x.Model.Fork, (isPrivate, isFork) => ToIcon(isPrivate.Value, isFork.Value))
                .ToProperty(this, x => x.Icon, scheduler: Scheduler.Immediate);

            // HtmlUrl is converted to a UriString and rebuilt into a scheme, host and owner/name
            // path.
            _webPageUrl = this.WhenAny(x => x.Model.HtmlUrl, x => x.Value)
                .Select(x => ParseWebPageUrl((UriString)x))
                .ToProperty(this, x => x.WebPageUrl);

            RefreshHasLocalCloneCommand = ReactiveCommand.Create();
            RefreshHasLocalCloneCommand
                .Subscribe(_ =>
                {
                    // A tracked repository counts as a local clone only when both its Id and its
                    // host URI match this tile.
                    HasLocalClone = trackedRepositories.Repositories.Any(x => x.Id == Id && x.HostUri == model.HostUri);
                });
        }

        static Octicon ToIcon(bool isPrivate, bool isFork)
        {
            return isPrivate ? Octicon.@lock : (isFork ? Octicon.repo_forked : Octicon.repo);
        }

        static string ToRepositoryName(string login, string owner, string name)
        {
            return login == owner ? name : owner + "/" + name;
        }

        static string ToNameWithOwner(string name, User owner)
        {
            // Returns null when either the name or the owner is missing, instead of producing a
            // partial string.
            return name != null &&  owner != null ?  owner.Login + "/" + name : null;
        }

        /// <summary>
        /// Swapping the model raises a change on Model, which drives every pipeline built in the
        /// constructor; HasLocalClone stays as it was until the refresh command runs again.
        /// </summary>
        public void Update(Api.GitHubRepository model)
        {
            Model = model;
        }

        static Uri ParseWebPageUrl(UriString cloneUri)
        {
            if (cloneUri == null)
                return null;

            // When the string is not a valid absolute URI, https is assumed as the scheme.
            var scheme = cloneUri.IsValidUri ? cloneUri.ToUri().Scheme : Uri.UriSchemeHttps;
            if (String.IsNullOrEmpty(cloneUri.Host))
                return null;

            var builder = new UriBuilder(scheme, cloneUri.Host)
            {
                Path = cloneUri.NameWithOwner.EnsureEndsWith('/'),
            };

            return builder.Uri;
        }
    }
}

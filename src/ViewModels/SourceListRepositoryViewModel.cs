/*
 * Wraps an IRepositoryModel for display in the source list, deriving its icon, display name, host
 * group and cloning indicators from the model's properties. Each derived value is a ReactiveUI
 * WhenAny stream turned into a read-only property with ObservableAsPropertyHelper, so it updates
 * whenever the model raises change notifications. Model is assigned once in the constructor. Only
 * IsCurrentlyVisibleRepository and ShowFullName are settable, and ShowFullName feeds the Name
 * stream. The static helpers GetIcon and GetGroupFromHost hold the mapping rules.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.UI;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class SourceListRepositoryViewModel : ReactiveObject, ISourceListRepositoryViewModel
    {
        /// <summary>
        /// Backing helper for Icon; it reads repo_create until the first computed value arrives.
        /// </summary>
        readonly ObservableAsPropertyHelper<Octicon> _octicon;
        public IRepositoryModel Model
        {
            get;
            private set;
        }

        /// <summary>
        /// An <see cref="UI.Octicon"/> representing the repository's type.
        /// </summary>
        public Octicon Icon
        {
             get { return _octicon.Value; }
        }

        readonly ObservableAsPropertyHelper<string> _name;
        /// <summary>
        /// The repository's name.
        /// </summary>
        public string Name
        {
            get { return _name.Value; }
        }

        readonly ObservableAsPropertyHelper<SourceListGroup> _group;
        /// <summary>
        /// The name of the actual host (currently one of GitHub, Enterprise, or Other).
        /// </summary>
        public SourceListGroup Group
        {
            get { return _group.Value; }
        }

        readonly ObservableAsPropertyHelper<bool> _showIcon;
        /// <summary>
        /// Whether to show the repository's <see cref="Icon"/>.
        /// </summary>
        public bool ShowIcon
        {
            get { return _showIcon.Value; }
        }

        readonly ObservableAsPropertyHelper<bool> _showProgressSpinner;
        /// <summary>
        /// Whether to show a progress spinner.
        /// </summary>
        public bool ShowProgressSpinner
        {
            get { return _showProgressSpinner.Value; }
        }

        bool _isCurrentlyVisibleRepository;
        /// <summary>
        /// Whether this repository is the currently visible repository.
        /// </summary>
        public bool IsCurrentlyVisibleRepository
        {
            get { return _isCurrentlyVisibleRepository; }
            set { this.RaiseAndSetIfChanged(ref _isCurrentlyVisibleRepository, value); }
        }

        bool showFullName;
        /// <summary>
        /// Whether to show the repository owner's name along with its name.
        /// </summary>
        public bool ShowFullName
        {
            get { return showFullName; }
            set { this.RaiseAndSetIfChanged(ref showFullName, value); }
        }

        /// <summary>
        /// Creates a new <see cref="SourceListRepositoryViewModel"/> given an <see cref="IRepositoryModel"/>.
        /// </summary>
        public SourceListRepositoryViewModel(IRepositoryModel model)
        {
            Ensure.ArgumentNotNull(model, "model");

            this.Model = model;

            // Recomputes the icon whenever any of the five model flags changes; for example
            // hosted, public, not a fork, not cloning and present on disk gives repo_create, while
            // the same repository marked private gives repo.
            _octicon = this.WhenAny(
                x => x.Model.IsPrivate,
                x => x.Model.IsCloning,
                x => x.Model.IsHosted,
                x => x.Model.IsLostOnDisk,
                x => x.Model.IsFork,
                (isPrivate, isCloning, isHosted, isLostOnDisk, isFork) =>
                    GetIcon(isPrivate.Value, isCloning.Value, isHosted.Value, isLostOnDisk.Value, isFork.Value))
                .ToProperty(this, x => x.Icon, Octicon.repo_create);
                   
            // Re-evaluated when either name or ShowFullName changes: with ShowFullName true, Name
            // is NameWithOwner, otherwise the plain Name.
            _name = this.WhenAny(
                x => x.Model.Name,
                x => x.Model.NameWithOwner,
                x => x.ShowFullName,
                (name, fullName, showFullName) => showFullName.Value ? fullName.Value : name.Value)
                .ToProperty(this, x => x.Name);

            // WhereNotNull drops null hosts, so Group stays at its Other initial value until a
            // host is set, and a later null host leaves the last group in place.
            _group = this.WhenAny(x => x.Model.RepositoryHost, x => x.Value)
                .WhereNotNull()
                .Select(GetGroupFromHost)
                .ToProperty(this, x => x.Group, SourceListGroup.Other);

            // ShowIcon and ShowProgressSpinner are opposites of IsCloning, so a cloning repository
            // shows the spinner instead of the icon.
            _showIcon = this.WhenAny(x => x.Model.IsCloning, x => !x.Value)
                .ToProperty(this, x => x.ShowIcon, false);

            _showProgressSpinner = this.WhenAny(x => x.Model.IsCloning, x => x.Value)
                .ToProperty(this, x => x.ShowProgressSpinner, false);
        }

        static SourceListGroup GetGroupFromHost(IRepositoryHost host)
        {
            if (host != null)
			{
				// IsGitHub is checked first, so a host with both flags set counts as GitHub; a
				// host with neither flag, or a null host, falls through to Other.
				if (host.IsGitHub)
					return SourceListGroup.GitHub;
				else if (host.IsEnterprise)
					return SourceListGroup.Enterprise;
			}

			return SourceListGroup.Other;
        }

        /// <summary>
        /// Precedence runs from lost on disk, to cloning, to not hosted. Only hosted repositories
        /// get a repo icon, and there private outranks fork. For example, a private fork gives
        /// repo, and a cloning repository that is lost on disk gives question.
        /// </summary>
        static Octicon GetIcon(bool isPrivate, bool isCloning, bool isHosted, bool isLostOnDisk, bool isFork)
        {
            if (isLostOnDisk)
                return Octicon.question;

            if (isCloning)
                return Octicon.desktop_download;

            if (!isHosted)
                return Octicon.device_desktop;

            return isPrivate ?
                Octicon.repo :
                isFork ?
                    Octicon.repo_forked :
                    Octicon.repo_create;
        }
    }
}

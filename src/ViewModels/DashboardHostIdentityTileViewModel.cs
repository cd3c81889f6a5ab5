using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Encapsulates the UI state of a model <see cref="IIdentity"/> instance of repository host dashboard tile.
    /// </summary>
    public class DashboardHostIdentityTileViewModel : ReactiveObject, IDashboardHostIdentityTileViewModel
    {
        readonly ObservableAsPropertyHelper<object> avatar;
        readonly ObservableAsPropertyHelper<string> login;

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardHostIdentityTileViewModel"/> class.
        /// </summary>
        /// <param name="model">The identity model instance.</param>
        public DashboardHostIdentityTileViewModel(IIdentity model)
        {
            Ensure.ArgumentNotNull(model, "model");
            Model = model;

            // Avatar and Login track later changes on the model, so the tile updates when the
            // identity's avatar or login changes.
            avatar = model.WhenAny(identity => identity.Avatar, change => change.Value)
                .ToProperty(this, vm => vm.Avatar);
            login = model.WhenAny(identity => identity.Login, change => change.Value)
                .ToProperty(this, vm => vm.Login);
        }

        /// <summary>
        /// The value comes from the latest change seen on the model's Avatar property.
        /// </summary>
        public object Avatar { get { return avatar.Value; } }

        public string Login { get { return login.Value; } }

        /// <inheritdoc/>
        public IIdentity Model { get; private set; }
    }
}

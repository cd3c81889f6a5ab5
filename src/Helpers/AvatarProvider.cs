/*
 * Every image lookup ends in GetImage, which asks the image cache and turns any failure into the
 * given default image after logging it. It then delivers on the main thread scheduler, so
 * subscribers never see an error from the cache's observable. The default images are created from
 * pack URIs on first use, frozen and shared by all calls. An account without a usable absolute
 * avatar address gets its default without touching the cache.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using GitHub.Api;
using GitHub.Cache;
using NLog;
using Octokit;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// Avatars through the image cache: an account's from its avatar address, a commit author's
    /// from the host's address for an e-mail address. The exported one is the public service's;
    /// IHostAvatarProvider gives those of other hosts. An avatar that can't be had is the default
    /// image.
    /// </summary>
    [Export(typeof(IAvatarProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AvatarProvider : IAvatarProvider
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IImageCache imageCache;
        readonly HostAddress hostAddress;
        /// <summary>
        /// Frozen after loading (see CreateBitmapImage), so one instance can be handed out to every
        /// caller and used off the thread that created it.
        /// </summary>
        readonly Lazy<BitmapImage> defaultUserBitmapImage = new Lazy<BitmapImage>(() =>
            CreateBitmapImage("pack://application:,,,/GitHub;component/Images/default_user_avatar.png"));
        readonly Lazy<BitmapImage> defaultOrgBitmapImage = new Lazy<BitmapImage>(() =>
            CreateBitmapImage("pack://application:,,,/GitHub;component/Images/default_org_avatar.png"));

        /// <summary>
        /// The constructor the container uses, fixed to the public service's host; the other one
        /// takes any host address.
        /// </summary>
        [ImportingConstructor]
        public AvatarProvider(IImageCache imageCache)
            : this(imageCache, HostAddress.GitHubDotComHostAddress)
        {
        }

        public AvatarProvider(IImageCache imageCache, HostAddress hostAddress)
        {
            Ensure.ArgumentNotNull(imageCache, nameof(imageCache));
            Ensure.ArgumentNotNull(hostAddress, nameof(hostAddress));

            this.imageCache = imageCache;
            this.hostAddress = hostAddress;
        }

        public BitmapImage DefaultUserBitmapImage { get { return defaultUserBitmapImage.Value; } }

        public BitmapImage DefaultOrgBitmapImage { get { return defaultOrgBitmapImage.Value; } }

        public IObservable<BitmapSource> GetAvatar(Account apiAccount)
        {
            Ensure.ArgumentNotNull(apiAccount, nameof(apiAccount));

            // Octokit's Organization and GitHubOrganization get the organisation picture; every
            // other account kind gets the user one.
            BitmapSource defaultImage = apiAccount is Organization || apiAccount is GitHubOrganization
                ? DefaultOrgBitmapImage
                : DefaultUserBitmapImage;
            Uri avatarUrl;
            // A null, empty or relative avatar address returns the default at once without asking
            // the cache.
            if (!Uri.TryCreate(apiAccount.AvatarUrl, UriKind.Absolute, out avatarUrl))
                return Observable.Return(defaultImage);

            return GetImage(avatarUrl, defaultImage);
        }

        public IObservable<Unit> InvalidateAvatar(Account apiAccount)
        {
            Ensure.ArgumentNotNull(apiAccount, nameof(apiAccount));

            Uri avatarUrl;
            // An unusable address has nothing cached under it, so the result is a single Unit and
            // nothing is invalidated.
            return Uri.TryCreate(apiAccount.AvatarUrl, UriKind.Absolute, out avatarUrl)
                ? imageCache.Invalidate(avatarUrl)
                : Observable.Return(Unit.Default);
        }

        public IObservable<BitmapSource> GetAvatar(string email)
        {
            Ensure.ArgumentNotNull(email, nameof(email));

            var avatarUrl = new Uri(hostAddress.WebUri, string.Format(CultureInfo.InvariantCulture,
                "avatars/u/e?email={0}&s=140", Uri.EscapeDataString(email)));
            return GetImage(avatarUrl, DefaultUserBitmapImage);
        }

        IObservable<BitmapSource> GetImage(Uri url, BitmapSource defaultImage)
        {
            return imageCache.GetImage(url)
                .Catch<BitmapSource, Exception>(ex =>
                {
                    log.Info("Could not get the avatar at '{0}': {1}", url, ex.Message);
                    return Observable.Return(defaultImage);
                })
                .ObserveOn(RxApp.MainThreadScheduler);
        }

        static BitmapImage CreateBitmapImage(string packUrl)
        {
            var image = new BitmapImage(new Uri(packUrl));
            image.Freeze();
            return image;
        }
    }
}

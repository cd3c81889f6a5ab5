using System;
using System.Reactive;
using Octokit;
using System.Windows.Media.Imaging;

namespace GitHub.Helpers
{
    /// <summary>
    /// The AvatarProvider provides Avatars for <see cref="Account"/>s.
    /// </summary>
    public interface IAvatarProvider
    {
        /// <summary>
        /// The default user and organization images are returned synchronously, unlike the
        /// observable GetAvatar overloads.
        /// </summary>
        BitmapImage DefaultUserBitmapImage { get; }

        BitmapImage DefaultOrgBitmapImage { get; }

        /// <summary>
        /// Gets an Avatar for an <see cref="Account"/>.
        /// </summary>
        /// <param name="apiAccount">The account or organization</param>
        /// <returns>An observable of a BitmapSource on the MainThread.</returns>
        IObservable<BitmapSource> GetAvatar(Account apiAccount);

        /// <summary>
        /// Invalidation exists only for accounts. There is no email-based counterpart to
        /// GetAvatar(string).
        /// </summary>
        IObservable<Unit> InvalidateAvatar(Account apiAccount);

        /// <summary>
        /// Gets an Avatar by email.
        /// </summary>
        /// <param name="email">An email address</param>
        /// <returns>An observable of a BitmapSource on the MainThread.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="email"/> is <code>null</code></exception>
        IObservable<BitmapSource> GetAvatar(string email);
    }
}

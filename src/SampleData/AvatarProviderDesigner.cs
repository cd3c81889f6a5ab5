/*
 * Sample IAvatarProvider whose constructor loads fixed default user and organization bitmaps from
 * WPF pack URIs naming image resources in the GitHub assembly. Every avatar lookup, by account or
 * by email, throws NotImplementedException. A bound view can show the two default images but
 * cannot request a per-account avatar.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using Octokit;
using GitHub.Helpers;
using System.Windows.Media.Imaging;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class AvatarProviderDesigner : IAvatarProvider
    {
        public AvatarProviderDesigner()
        {
            // Both defaults are built once, here, and their setters are private, so nothing
            // outside the constructor replaces them.
            DefaultUserBitmapImage = App.CreateBitmapImage("pack://application:,,,/GitHub;component/Images/default_user_avatar.png");
            DefaultOrgBitmapImage = App.CreateBitmapImage("pack://application:,,,/GitHub;component/Images/default_org_avatar.png");
        }

        public BitmapImage DefaultUserBitmapImage
        {
            get; private set;
        }

        public BitmapImage DefaultOrgBitmapImage
        {
            get; private set;
        }

        /// <summary>
        /// Throws at the call itself, before any observable exists, so there is no subscription for
        /// the error to reach.
        /// </summary>
        public IObservable<BitmapSource> GetAvatar(Account apiAccount)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> InvalidateAvatar(Account apiAccount)
        {
            throw new NotImplementedException();
        }

        public IObservable<System.Windows.Media.Imaging.BitmapSource> GetAvatar(string email)
        {
            throw new NotImplementedException();
        }
    }
}

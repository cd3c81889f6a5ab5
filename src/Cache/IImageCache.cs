/*
 * Declares a disposable image cache keyed by Uri, with observable reads, seeding with an explicit
 * expiration, and invalidation.
 */
using System;
using System.Reactive;
using System.Windows.Media.Imaging;

namespace GitHub.Cache
{
    public interface IImageCache : IDisposable
    {
        IObservable<BitmapSource> GetImage(Uri url);
        IObservable<Unit> SeedImage(Uri url, BitmapSource image, DateTimeOffset expiration);
        IObservable<Unit> Invalidate(Uri url);
    }
}

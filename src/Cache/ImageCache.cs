/*
 * Serves images by address from the shared local-machine blob cache. On a miss it downloads the
 * bytes and stores them, and it decodes the bytes into frozen bitmaps. Entries are keyed by the
 * address's text after an "image|" prefix, so GetImage, SeedImage and Invalidate all reach the
 * same entry for one address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using Akavache;
using GitHub.Helpers;

namespace GitHub.Cache
{
    /// <summary>
    /// Downloaded images, kept as their bytes in the shared local-machine cache for a week and
    /// decoded into frozen images (usable on any thread).
    /// </summary>
    [Export(typeof(IImageCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ImageCache : IImageCache
    {
        static readonly TimeSpan cacheDuration = TimeSpan.FromDays(7);

        readonly IBlobCache cache;
        readonly IImageDownloader imageDownloader;

        [ImportingConstructor]
        public ImageCache(ISharedCache sharedCache, IImageDownloader imageDownloader)
        {
            Ensure.ArgumentNotNull(sharedCache, nameof(sharedCache));
            Ensure.ArgumentNotNull(imageDownloader, nameof(imageDownloader));

            cache = sharedCache.LocalMachine;
            this.imageDownloader = imageDownloader;
        }

        public IObservable<BitmapSource> GetImage(Uri url)
        {
            Ensure.ArgumentNotNull(url, nameof(url));

            var key = GetKey(url);
            // Deferred so that the cache is read at subscription. A miss (KeyNotFoundException)
            // downloads the image, stores the bytes for seven days, then passes the same bytes on
            // to be decoded. Any other cache error still reaches the subscriber.
            return Observable.Defer(() => cache.Get(key))
                .Catch<byte[], KeyNotFoundException>(_ => imageDownloader.DownloadImageBytes(url)
                    .SelectMany(bytes => cache.Insert(key, bytes, DateTimeOffset.Now + cacheDuration).Select(__ => bytes)))
                .Select(LoadImage);
        }

        public IObservable<Unit> SeedImage(Uri url, BitmapSource image, DateTimeOffset expiration)
        {
            Ensure.ArgumentNotNull(url, nameof(url));
            Ensure.ArgumentNotNull(image, nameof(image));

            // A seeded image is stored as PNG bytes, which LoadImage decodes the same way as
            // downloaded ones.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                // The encoding runs when SeedImage is called, before anything subscribes to the
                // returned insert.
                encoder.Save(stream);
                return cache.Insert(GetKey(url), stream.ToArray(), expiration);
            }
        }

        public IObservable<Unit> Invalidate(Uri url)
        {
            Ensure.ArgumentNotNull(url, nameof(url));

            return cache.Invalidate(GetKey(url));
        }

        // The shared cache belongs to its own owner.
        public void Dispose()
        {
        }

        static string GetKey(Uri url)
        {
            // Two Uri objects with the same text share one entry.
            return "image|" + url;
        }

        static BitmapSource LoadImage(byte[] bytes)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, which lets the stream be disposed
                // right after and the image be frozen.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}

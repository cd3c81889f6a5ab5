/*
 * Downloads an image's bytes over HTTP through one shared client with a 30-second timeout. The
 * result is an observable that emits the whole body once.
 */
using System;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Reactive.Linq;

namespace GitHub.Helpers
{
    [Export(typeof(IImageDownloader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ImageDownloader : IImageDownloader
    {
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Fails with HttpRequestException when the server answers with anything but success.
        /// </summary>
        public IObservable<byte[]> DownloadImageBytes(Uri imageUri)
        {
            Ensure.ArgumentNotNull(imageUri, nameof(imageUri));

            // FromAsync sends a new request for each subscription. ConfigureAwait(false) keeps the
            // continuations off the caller's context. The response is disposed after its body has
            // been read.
            return Observable.FromAsync(async () =>
            {
                using (var response = await httpClient.GetAsync(imageUri).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            });
        }
    }
}

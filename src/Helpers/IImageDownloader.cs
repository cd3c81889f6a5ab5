/*
 * Declares downloading an image by Uri, yielding its raw bytes as one observable array.
 */
using System;
using System.Net.Cache;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using GitHub.Api;

namespace GitHub.Helpers
{
    public interface IImageDownloader
    {
        IObservable<byte[]> DownloadImageBytes(Uri imageUri);
    }
}

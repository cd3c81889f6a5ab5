/*
 * Builds image diff models for committed or uncommitted files by decoding file content into a
 * BitmapSource. Content comes either from the repository's git client, capped at 10 MiB, or from a
 * stream the caller already holds, such as Git LFS content. Every TryLoadImageDiff overload maps a
 * decoded bitmap to an ImageFileDiff and a null bitmap to an ErrorFileDiff. Decoding runs through
 * GetBitmapFromStream, which also disposes the stream after a delay.
 */
using System;
using System.Windows.Media.Imaging;
using GitHub.Helpers;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// Represents the diff between to images.
    /// </summary>
    public class ImageFileDiff : FileDiff, IImageFileDiff
    {
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes, the size limit passed to LoadContentForFile.
        /// </summary>
        const int maxImageFileSize = 10 * 1024 * 1024;

        public BitmapSource Image { get; private set; }

        public static IObservable<IFileDiff> TryLoadImageDiff(UncommittedFile uncommittedFile)
        {
            // The uncommitted overload passes a null commit identity, unlike the committed
            // overload, which passes CommitIdentity.
            return LoadImage(uncommittedFile.Repository, null, uncommittedFile.RelativeFilePath)
                .Select(bitmap =>
                {
                    return bitmap != null
                        ? (IFileDiff)new ImageFileDiff(uncommittedFile, bitmap)
                        : (IFileDiff)new ErrorFileDiff(uncommittedFile);
                });
        }

        public static IObservable<IFileDiff> TryLoadImageDiff(CommittedFile committedFile)
        {
            return LoadImage(committedFile.Repository, committedFile.CommitIdentity, committedFile.RelativeFilePath)
                .Select(bitmap =>
                {
                    return bitmap != null
                        ? (IFileDiff)new ImageFileDiff(committedFile, bitmap)
                        : (IFileDiff)new ErrorFileDiff(committedFile);
                });
        }

        /// <summary>
        /// The stream overloads skip the git client and decode the given stream directly; a null or
        /// empty stream yields an ErrorFileDiff.
        /// </summary>
        public static IObservable<IFileDiff> TryLoadImageDiff(CommittedFile committedFile, Stream stream)
        {
            return GetBitmapFromStream(stream)
                .Select(bitmap =>
                {
                    return bitmap != null
                        ? (IFileDiff)new ImageFileDiff(committedFile, bitmap)
                        : (IFileDiff)new ErrorFileDiff(committedFile);
                });
        }

        public static IObservable<IFileDiff> TryLoadImageDiff(UncommittedFile uncommitted, Stream stream)
        {
            return GetBitmapFromStream(stream)
                .Select(bitmap =>
                {
                    return bitmap != null
                        ? (IFileDiff)new ImageFileDiff(uncommitted, bitmap)
                        : (IFileDiff)new ErrorFileDiff(uncommitted);
                });
        }

        public ImageFileDiff(CommittedFile committedFile, BitmapSource image)
            : base(committedFile)
        {
            // Both constructors require a non-null image; the TryLoadImageDiff overloads only call
            // them after checking the bitmap for null.
            Ensure.ArgumentNotNull(image, "image");

            Image = image;
        }

        public ImageFileDiff(UncommittedFile uncommittedFile, BitmapSource image)
            : base(uncommittedFile)
        {
            Ensure.ArgumentNotNull(image, "image");

            Image = image;
        }

        static IObservable<BitmapSource> LoadImage(IRepositoryModel repository, ICommitIdentity commit, string relativePath)
        {
            // SelectMany decodes each stream the client emits, so every loaded stream produces one
            // bitmap or null.
            return repository.GitClient.LoadContentForFile(repository, commit, relativePath, maxImageFileSize)
                .SelectMany(GetBitmapFromStream);
        }

        static IObservable<BitmapSource> GetBitmapFromStream(Stream stream)
        {
            // Defer postpones the null and length checks until subscription, so they see the
            // stream's state at that moment rather than at the call.
            return Observable.Defer(() =>
            {
                // A null or zero-length stream becomes a null bitmap without calling ImageLoader,
                // and the caller turns that null into an ErrorFileDiff.
                IObservable<BitmapSource> bitmapSource = (stream != null && stream.Length > 0) ? 
                    ImageLoader.Load(stream) : Observable.Return((BitmapSource)null);

                return bitmapSource
                    .Do(x =>
                    {
                        // After a value is emitted, the stream stays open for another ten seconds
                        // and is then disposed by a timer on the main thread scheduler.
                        Observable.Timer(TimeSpan.FromSeconds(10D), RxApp.MainThreadScheduler).Subscribe(_ =>
                        {
                            if (stream != null)
                                stream.Dispose();
                        });
                    })
                    .Catch<BitmapSource, NotSupportedException>(ex =>
                    {
                        return Observable.Return((BitmapImage) null);
                    });
                });
        }        
    }
}

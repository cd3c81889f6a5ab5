using System;
using System.IO;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using ReactiveUI;

namespace GitHub.Helpers
{
    public static class ImageLoader
    {
        /// <summary>
        /// Decodes the image off the UI thread into a frozen bitmap that any thread may use; a
        /// stream in no format WPF knows gives a NotSupportedException.
        /// </summary>
        public static IObservable<BitmapSource> Load(Stream stream)
        {
            Ensure.ArgumentNotNull(stream, nameof(stream));

            return Observable.Start(() =>
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return (BitmapSource)image;
            }, RxApp.TaskpoolScheduler);
        }
    }
}

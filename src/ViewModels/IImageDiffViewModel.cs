/*
 * Diff view model for images, exposing a WPF BitmapSource.
 */
using System.Windows.Media.Imaging;

namespace GitHub.ViewModels
{
    public interface IImageDiffViewModel : IDiffViewModel
    {
        BitmapSource Image { get; }
    }
}

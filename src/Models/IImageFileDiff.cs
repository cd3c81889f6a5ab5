/*
 * File diff variant that carries a WPF bitmap image.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;

namespace GitHub.Models
{
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IImageFileDiff : IFileDiff
    {
        BitmapSource Image { get; }
    }
}

/*
 * Exposes the image of an image file diff to the view, kept current as the model or its image
 * changes.
 */
using System;
using System.Windows.Media.Imaging;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class ImageDiffViewModel : DiffViewModel<IImageFileDiff>, IImageDiffViewModel
    {
        readonly ObservableAsPropertyHelper<BitmapSource> image;

        public ImageDiffViewModel(IImageFileDiff model)
            : base(model)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            Ensure.ArgumentNotNull(model, nameof(model));
#pragma warning restore CS0618 // Type or member is obsolete

            // WhenAny watches the Model.Image path, so replacing Model or its Image updates Image
            // and raises its change notification.
            image = this.WhenAny(x => x.Model.Image, x => x.Value)
                        .ToProperty(this, x => x.Image);
        }

        public BitmapSource Image { get { return image.Value; } }
    }
}

using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GitHub.UI
{
    /// <summary>
    /// An emoji shown inline in text, scaled to fit its box.
    /// </summary>
    public class EmojiImage : Image
    {
        public EmojiImage()
        {
            Stretch = Stretch.Uniform;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        public void SetSource(BitmapSource image)
        {
            Source = image;
        }
    }
}

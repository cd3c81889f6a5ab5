/*
 * Plain immutable pieces of inline content: text, hyperlink text, or a bitmap with an optional
 * tooltip. They share an abstract base so a sequence of them can be held as one type.
 */
using System.Windows.Media.Imaging;

namespace GitHub.Models
{
    public abstract class InlineModel 
    {
        /// <summary>
        /// The protected constructor means only the subclasses in this file and other derived types
        /// can create instances.
        /// </summary>
        protected InlineModel() {}
    }

    public class TextInlineModel: InlineModel
    {
        public TextInlineModel(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class HyperlinkInlineModel: InlineModel
    {
        public HyperlinkInlineModel(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class ImageInlineModel: InlineModel
    {
        public ImageInlineModel(BitmapSource image)
        {
            Image = image;
        }

        /// <summary>
        /// The one-argument constructor leaves Tooltip null.
        /// </summary>
        public ImageInlineModel(BitmapSource image, string tooltip)
            : this(image)
        {
            Tooltip = tooltip;
        }

        public BitmapSource Image { get; private set; }

        public string Tooltip { get; private set; }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// A single-line text block that ends text too long for its width with an ellipsis.
    /// </summary>
    public class TrimmedTextBlock : TextBlock
    {
        public TrimmedTextBlock()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
            TextWrapping = TextWrapping.NoWrap;
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GitHub.UI
{
    /// <summary>
    /// Shows a path with its directory part in the secondary text colour and its file name in the
    /// normal colour, trimmed with an ellipsis when too long.
    /// </summary>
    public class DirectoryColorPathTextBlock : TextBlock
    {
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path", typeof(string), typeof(DirectoryColorPathTextBlock),
            new PropertyMetadata(null, (d, e) => ((DirectoryColorPathTextBlock)d).ShowPath((string)e.NewValue)));

        public DirectoryColorPathTextBlock()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        void ShowPath(string path)
        {
            Inlines.Clear();
            if (string.IsNullOrEmpty(path))
                return;

            var nameStart = path.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            if (nameStart > 0)
                Inlines.Add(new Run(path.Substring(0, nameStart)) { Foreground = GitHubBrushes.GHTextSecondaryBrush });
            Inlines.Add(new Run(path.Substring(nameStart)));
        }
    }
}

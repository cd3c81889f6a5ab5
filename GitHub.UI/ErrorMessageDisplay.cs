using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// An error message (its content) shown in the error colour; views show and hide it.
    /// </summary>
    public class ErrorMessageDisplay : ContentControl
    {
        public ErrorMessageDisplay()
        {
            Foreground = GitHubBrushes.GitHubErrorBrush;
        }
    }
}

using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// The progress bar of the views (loading indicators and quota bars).
    /// </summary>
    public class GitHubProgressBar : ProgressBar
    {
    }
}

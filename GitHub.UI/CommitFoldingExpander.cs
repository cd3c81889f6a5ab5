using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// The expander of a commit in the history list: the header shows the commit, the content
    /// (its files) is folded away until the header is clicked.
    /// </summary>
    public class CommitFoldingExpander : Expander
    {
    }
}

/*
 * Holds the commit a tooltip describes and the point it is anchored to, both fixed at
 * construction.
 */
using System.Windows;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class CommitToolTipViewModel : ReactiveObject
    {
        public CommitToolTipViewModel(ICommitViewModel commit, Point anchor)
        {
            Commit = commit;
            Anchor = anchor;
        }

        public Point Anchor { get; private set; }

        public ICommitViewModel Commit { get; private set; }
    }
}

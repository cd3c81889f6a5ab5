/*
 * Kinds of selection in the comparison graph; referencing SelectedCommitRange draws an Obsolete
 * warning.
 */
using System;

namespace GitHub.ViewModels.ComparisonGraph
{
    public enum SelectionState
    {
        SelectedBranch,
        SelectedCommit,
        [Obsolete("we're not supporting this in the current release")]
        SelectedCommitRange,
        SelectedChanges
    }
}

/*
 * Diff margin contract: settable diff lines and a call to redraw it.
 */
using System.Collections.Generic;
using GitHub.ViewModels;

namespace GitHub.Views.Diffs
{
    public interface IDiffInfoMargin
    {
        List<DiffLine> Lines { get; set; }
        void InvalidateVisual();
    }
}

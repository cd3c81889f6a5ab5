/*
 * A text diff view that exposes its DiffLine list through a getter.
 */
using System.Collections.Generic;
using GitHub.ViewModels;

namespace GitHub.Views.Diffs
{
    public interface ITextDiffView
    {
        List<DiffLine> Lines { get; }
    }
}

/*
 * A diff view model whose content is a list of DiffLine entries.
 */
using System.Collections.Generic;
using GitHub.ViewModels;

namespace GitHub.ViewModels
{
    public interface ITextDiffViewModel : IDiffViewModel
    {
        List<DiffLine> Lines { get; }
    }
}

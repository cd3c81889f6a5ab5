/*
 * Text file diff held as a list of styled DiffLine entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GitHub.ViewModels;

namespace GitHub.Models
{
    public interface ITextFileDiff : IFileDiff
    {
        List<GitHub.ViewModels.DiffLine> Lines { get; }
    }
}

/*
 * Diff view model for blobs that adds an explanation message and a command to open the containing
 * folder.
 */
using System.Diagnostics.CodeAnalysis;
using GitHub.Helpers;
using System.Reactive.Linq;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IBlobDiffViewModel : IDiffViewModel
    {
        string ExplanationMessage { get; }
        ReactiveCommand<System.Reactive.Unit> OpenContainingFolder { get; }
    }
}

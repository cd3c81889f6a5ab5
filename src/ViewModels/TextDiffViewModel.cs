/*
 * A view model for a text file diff that republishes the model's diff lines as Lines and builds a
 * staging item from the file's paths.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GitHub.Models;
using GitHub.RepositoryConnections;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class TextDiffViewModel : DiffViewModel<ITextFileDiff>, ITextDiffViewModel
    {
        readonly ObservableAsPropertyHelper<List<DiffLine>> lines;

        public TextDiffViewModel(ITextFileDiff model)
            : base(model)
        {
            // Follows every Model change, with Lines null while Model is null.
            lines = this.WhenAny(x => x.Model, x => x.Value != null ? x.Value.Lines : null)
                .ToProperty(this, x => x.Lines);
        }

        public List<DiffLine> Lines { get { return lines.Value; } }

        public override IStageable GetStageable()
        {
            // Passes the old relative path as well as the current one.
            return new FileToStage(Model.RelativePath, Model.OldRelativePath);
        }
    }
}

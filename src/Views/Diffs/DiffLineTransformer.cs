/*
 * Colours the text of added and deleted lines in a diff view. Each document line is matched to its
 * entry in the host's Lines list by 1-based line number. AvalonEdit calls ColorizeLine for each
 * line it builds. Context, header and any other style keep the default foreground.
 */
using GitHub.Helpers;
using GitHub.UI;
using GitHub.ViewModels;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace GitHub.Views.Diffs
{
    public class DiffLineTransformer : DocumentColorizingTransformer
    {
        private readonly ITextDiffView host;

        public DiffLineTransformer(ITextDiffView host)
        {
            Ensure.ArgumentNotNull(host, "host");
            this.host = host;
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            if (host.Lines == null || host.Lines.Count == 0) return;

            // Guards the lookup below: line N reads index N − 1, so lines past the end of the list
            // are left unchanged.
            if (line.LineNumber > host.Lines.Count) return;

            var diffLine = host.Lines[line.LineNumber - 1];

            switch (diffLine.Style)
            {
                case DiffLineStyle.Added:
                    var addStart = line.Offset;
                    // ChangeLinePart takes document offsets, so the range runs from the line's
                    // offset across its length, which excludes the line break.
                    ChangeLinePart(addStart, addStart + line.Length, vl => vl.TextRunProperties.SetForegroundBrush(GitHubBrushes.AddedForeground));
                    break;
                case DiffLineStyle.Deleted:
                    var delStart = line.Offset;
                    ChangeLinePart(delStart, delStart + line.Length, vl => vl.TextRunProperties.SetForegroundBrush(GitHubBrushes.RemovedForeground));
                    break;
            }
        }
    }
}

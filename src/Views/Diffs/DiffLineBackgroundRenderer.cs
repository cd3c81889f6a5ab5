/*
 * Paints the background behind each visible line of a diff text view. The colour comes from the
 * style of the matching entry in the host's Lines list. It runs in AvalonEdit's background layer,
 * beneath the text. Every matched line gets a full-width fill. Lines carrying a Highlight range
 * also get the stronger added or removed highlight over just that span.
 */
using System;
using System.Linq;
using System.Windows.Media;
using GitHub.Helpers;
using GitHub.UI;
using GitHub.ViewModels;
using ICSharpCode.AvalonEdit.Rendering;

namespace GitHub.Views.Diffs
{
    public class DiffLineBackgroundRenderer : IBackgroundRenderer
    {
        /// <summary>
        /// The host is read on every draw, so a changed host.Lines appears at the next redraw.
        /// </summary>
        private readonly ITextDiffView host;

        public DiffLineBackgroundRenderer(ITextDiffView host)
        {
            Ensure.ArgumentNotNull(host, "host");
            this.host = host;
        }

        public KnownLayer Layer => KnownLayer.Background;

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (host.Lines == null)
                return;

            foreach (var visLine in textView.VisualLines)
            {
                // Document line numbers are 1-based and the list is 0-based. Lines beyond the list
                // are left unpainted.
                var lineNumberIndex = visLine.FirstDocumentLine.LineNumber - 1;
                if (lineNumberIndex >= host.Lines.Count)
                    continue;

                var diffLine = host.Lines[lineNumberIndex];
                var brush = default(Brush);
                var highlight = default(Brush);

                switch (diffLine.Style)
                {
                    case DiffLineStyle.Context:
                        brush = GitHubBrushes.ContextBackground;
                        break;
                    case DiffLineStyle.Header:
                        brush = GitHubBrushes.HeaderBackground;
                        break;
                    case DiffLineStyle.Added:
                        brush = GitHubBrushes.AddedBackground;
                        highlight = GitHubBrushes.AddedHighlight;
                        break;
                    case DiffLineStyle.Deleted:
                        brush = GitHubBrushes.RemovedBackground;
                        highlight = GitHubBrushes.RemovedHighlight;
                        break;
                }
                
                // The union over columns 0 to 1000 supplies only the line's top and height. The
                // width is textView.ActualWidth, so the fill reaches the view's right edge however
                // short the text is.
                var lineRectangle = BackgroundGeometryBuilder.GetRectsFromVisualSegment(textView, visLine, 0, 1000)
                    .Aggregate(System.Windows.Rect.Union);

                drawingContext.DrawRectangle(
                    brush,
                    GitHubBrushes.BorderlessPen,
                    new System.Windows.Rect(0d, lineRectangle.Top, textView.ActualWidth, lineRectangle.Height));

                // Highlight changed text
                if (diffLine.Highlight != null)
                {
                    // Highlight holds a start offset within the line and a length. Both ends go
                    // through GetVisualColumn, so a start of 4 with length 3 covers offsets 4 to
                    // 7. A span that crosses wrapped rows yields one rectangle per row.
                    var start = visLine.GetVisualColumn(diffLine.Highlight.Item1);
                    var end = visLine.GetVisualColumn(diffLine.Highlight.Item1 + diffLine.Highlight.Item2);

                    var segmentHighlights = BackgroundGeometryBuilder.GetRectsFromVisualSegment(textView, visLine, start, end);

                    foreach (var segmentHighlight in segmentHighlights)
                    {
                        drawingContext.DrawRectangle(
                            highlight,
                            GitHubBrushes.BorderlessPen,
                            segmentHighlight);
                    }
                }
            }
        }
    }
}

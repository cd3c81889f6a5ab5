/*
 * Draws a margin beside an AvalonEdit diff view. The margin holds two columns of old and new line
 * numbers, a background for each line by its diff style, and the style prefix on changed lines.
 * MeasureOverride sizes the margin from the line-number text and the prefix text, and keeps the
 * line-number FormattedText, which OnRender reuses. So a measure with non-empty Lines must come
 * before rendering. OnRender matches each visible editor line to an entry in Lines by document
 * line number and fills its background. It then hands off to DrawHeaderText or DrawDiffLineText
 * and draws two vertical dividers. The typeface is built once from the text view and then cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GitHub.Helpers;
using GitHub.UI;
using GitHub.ViewModels;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace GitHub.Views.Diffs
{
    public class DiffInfoMargin : AbstractMargin, IDiffInfoMargin
    {
        /// <summary>
        /// Widths are in device-independent pixels. columnCount is the two number columns, and
        /// lineNumberMarginCount is how many textHorizontalMargin paddings are added to their
        /// combined width.
        /// </summary>
        private const int columnCount = 2;
        private const int minLineNumbersWidth = 80;
        private const int lineNumberMarginCount = 4;
        private const double textHorizontalMargin = 4;
        private const double borderWidth = 1d;
        private const int largeFontAlignment = 3;
        private const int maxSpaceForPrefix = 15;
        private const int spaceForLineNumbersHorizontalMargin = 2;
        private const int diffPrefixFtHorizontalMargin = 2;

        /// <summary>
        /// nullPen is a default Pen with no brush, so rectangles drawn with it get no outline. Both
        /// statics are frozen in the static constructor so the shared instances can't be changed.
        /// </summary>
        private static readonly Pen nullPen;
        private static readonly Brush backBrush;
        /// <summary>
        /// FontSizeConverter turns "10pt" into device-independent pixels: 10 × 96 / 72 ≈ 13.33.
        /// Line numbers use this size whatever the control's own font size is.
        /// </summary>
        private static readonly double defaultFontSize;

        /// <summary>
        /// AffectsMeasure makes assigning a new list rerun MeasureOverride, which refreshes
        /// lineNumberFt. Changing the same list in place doesn't trigger this.
        /// </summary>
        public static readonly DependencyProperty LinesProperty = DependencyProperty.Register(
            "Lines", typeof(List<DiffLine>), typeof(DiffInfoMargin),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Set by MeasureOverride and read by OnRender. It stays null until the first measure with
        /// non-empty Lines.
        /// </summary>
        private FormattedText lineNumberFt;
        private FormattedText diffPrefixFt;
        private Typeface typeFace;

        static DiffInfoMargin()
        {
            nullPen = new Pen();
            nullPen.Freeze();
            // This brush is used only by the FormattedText objects built for measuring. Those
            // objects are never drawn, so the colour never shows.
            backBrush = new SolidColorBrush(Color.FromRgb(255, 0, 255));
            backBrush.Freeze();

            var converter = new FontSizeConverter();
            var convertedFontSize = converter.ConvertFrom("10pt");
            defaultFontSize = (double)convertedFontSize;
        }

        public List<DiffLine> Lines
        {
            get { return (List<DiffLine>)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With no lines the margin takes no width, and OnRender returns before it would read
            // lineNumberFt.
            if (Lines == null || Lines.Count == 0)
                return new Size(0d, 0d);

            // The last entry's new line number sets the digits to measure. If it is null or
            // shorter than three characters, "999" is used, so "42" is measured as "999" and room
            // for three digits is always reserved.
            var lastLineNum = Lines.Last().NewLineNumber ?? "999";
            if (lastLineNum.Length < 3)
                lastLineNum = "999";

            var fontSize = (double)GetValue(TextBlock.FontSizeProperty);
            var typeface = TypeFace;

            lineNumberFt = new FormattedText(
                lastLineNum, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, backBrush);

            diffPrefixFt = new FormattedText(
                "+ ", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, backBrush);

            // If three digits measure 20 wide: 20 × 2 + 4 × 4 = 56, which is raised to the minimum
            // of 80.
            var lineNumberMargin = (lineNumberFt.Width * columnCount) + (textHorizontalMargin * lineNumberMarginCount);
            lineNumberMargin = Math.Max(lineNumberMargin, minLineNumbersWidth);

            // A prefix measuring 12 gives 12 + 2 = 14, raised to 15. The total is then 80 + 1 + 15
            // = 96, rounded up by Math.Ceiling. Only a width is requested; the height is 0.
            var diffMargin = diffPrefixFt.WidthIncludingTrailingWhitespace + diffPrefixFtHorizontalMargin;
            diffMargin = Math.Max(diffMargin, maxSpaceForPrefix);

            var requestedWidth = lineNumberMargin + borderWidth + diffMargin;

            return new Size(Math.Ceiling(requestedWidth), 0d);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Lines == null || Lines.Count == 0)
                return;

            // Recomputed the same way as in MeasureOverride, but rounded up first. At the minimum
            // of 80, each column is 40 wide.
            var lineNumberMargin = Math.Ceiling((lineNumberFt.Width * columnCount) + (textHorizontalMargin * lineNumberMarginCount));
            lineNumberMargin = Math.Max(lineNumberMargin, minLineNumbersWidth);
            var lineNumberWidth = Math.Ceiling(lineNumberMargin / 2);

            // When the view's visual lines aren't valid, no per-line drawing happens, but the
            // dividers below are still drawn.
            var visLines = TextView.VisualLinesValid ? TextView.VisualLines : Enumerable.Empty<VisualLine>();

            foreach (var visLine in visLines)
            {
                // Unions the rectangles for visual columns 0 to 1000 into one, giving the line's
                // top and height.
                var visLineRectangle = BackgroundGeometryBuilder.GetRectsFromVisualSegment(TextView, visLine, 0, 1000).Aggregate(Rect.Union);
                // Document line numbers start at 1 and Lines at index 0. Lines past the end of the
                // list get no background or numbers.
                var lineNumberIndex = visLine.FirstDocumentLine.LineNumber - 1;
                
                if (lineNumberIndex >= Lines.Count) continue;
                
                var diffLine = Lines[lineNumberIndex];

                // This local shadows the static backBrush. A style outside the four cases leaves
                // both brushes null, and DrawRectangle then fills nothing.
                Brush backBrush = null;
                Brush borderBrush = null;

                switch (diffLine.Style)
                {
                    case DiffLineStyle.Header:
                        backBrush = GitHubBrushes.HeaderBackground;
                        borderBrush = GitHubBrushes.HeaderBackground;
                        break;
                    case DiffLineStyle.Added:
                        backBrush = GitHubBrushes.AddedMarginBackground;
                        borderBrush = GitHubBrushes.AddedBackground;
                        break;
                    case DiffLineStyle.Deleted:
                        backBrush = GitHubBrushes.RemovedMarginBackground;
                        borderBrush = GitHubBrushes.RemovedBackground;
                        break;
                    case DiffLineStyle.Context:
                        backBrush = GitHubBrushes.ContextMarginBackground;
                        borderBrush = GitHubBrushes.ContextBackground;
                        break;
                }

                // With 40-wide columns, the style background covers x 0 to 80 and the border brush
                // fills from 80 to the margin's right edge.
                var editorMargin = lineNumberWidth * columnCount;

                var borderLeftOffset = editorMargin;
                var contentLeftOffset = borderLeftOffset;
                var contentWidth = ActualWidth - borderLeftOffset;

                drawingContext.DrawRectangle(backBrush, nullPen, new Rect(0, visLineRectangle.Top, borderLeftOffset, visLineRectangle.Height));
                drawingContext.DrawRectangle(borderBrush, nullPen, new Rect(contentLeftOffset, visLineRectangle.Top, contentWidth, visLineRectangle.Height));

                // header lines need to be handled specially
                if (diffLine.Style == DiffLineStyle.Header)
                {
                    // The top is offset by the view's line padding so the margin text lines up
                    // with the editor text.
                    DrawHeaderText(drawingContext, diffLine, lineNumberWidth, visLineRectangle.Top + TextView.Options.LinePadding.Top);
                }
                else
                {
                    DrawDiffLineText(drawingContext, diffLine, lineNumberWidth, visLineRectangle.Top + TextView.Options.LinePadding.Top, lineNumberMargin);
                }
            }

            // draw the divider lines last
            var dividerLineFromPoint = new Point(Math.Ceiling(lineNumberWidth) + GitHubBrushes.MarginDividerLine.Thickness / 2, 0);
            // Each divider sits at a column edge (40 and 80 in the example) plus half the pen
            // thickness, so the stroke is centred on the edge. Both run down the full document
            // height.
            var dividerLineToPoint = new Point(dividerLineFromPoint.X, TextView.DocumentHeight);
            var secondDividerLineFromPoint = new Point(Math.Ceiling(lineNumberMargin) + GitHubBrushes.MarginDividerLine.Thickness / 2, 0);
            var secondDividerLineToPoint = new Point(secondDividerLineFromPoint.X, TextView.DocumentHeight);
            drawingContext.DrawLine(GitHubBrushes.MarginDividerLine, dividerLineFromPoint, dividerLineToPoint);
            drawingContext.DrawLine(GitHubBrushes.MarginDividerLine, secondDividerLineFromPoint, secondDividerLineToPoint);
        }

        /// <summary>
        /// Draws both line numbers right-aligned in their columns, and for added or deleted lines
        /// draws the style prefix just past them. spaceForLineNumbers is the width of both columns
        /// together.
        /// </summary>
        private void DrawDiffLineText(DrawingContext drawingContext, DiffLine diffLine, double lineNumberWidth, double diffNumberTop, double spaceForLineNumbers)
        {
            var typeface = TypeFace;
            FormattedText fText;
            var fontSize = (double)GetValue(TextBlock.FontSizeProperty);

            // Added and deleted lines get their own number colour; every other style uses the
            // plain margin foreground.
            Brush lineNumberBrush;
            switch (diffLine.Style)
            {
                case DiffLineStyle.Added:
                case DiffLineStyle.Deleted:
                    lineNumberBrush = GitHubBrushes.MarginChangedLineForeground;
                    break;
                default:
                    lineNumberBrush = GitHubBrushes.MarginForeground;
                    break;
            }

            if (diffLine.OldLineNumber != null)
            {
                fText = new FormattedText(
                    diffLine.OldLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, lineNumberBrush);

                // Right-aligns the number in the first column: with a column 40 wide and a number
                // 14 wide, 40 − 14 − 4 = 22.
                var leftOffset = lineNumberWidth - fText.WidthIncludingTrailingWhitespace - textHorizontalMargin;

                drawingContext.DrawText(fText, new Point(leftOffset, diffNumberTop));
            }

            if (diffLine.NewLineNumber != null)
            {
                fText = new FormattedText(
                    diffLine.NewLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, lineNumberBrush);

                // The same right-alignment in the second column: 80 − 14 − 4 = 62.
                var leftOffset = Math.Ceiling(lineNumberWidth * columnCount - fText.WidthIncludingTrailingWhitespace - textHorizontalMargin);

                drawingContext.DrawText(fText, new Point(leftOffset, diffNumberTop));
            }

            if (diffLine.Style == DiffLineStyle.Added || diffLine.Style == DiffLineStyle.Deleted)
            {
                var foreground = diffLine.Style == DiffLineStyle.Added ? GitHubBrushes.AddedForeground : GitHubBrushes.RemovedForeground;

                // The prefix uses the control's font size, not the fixed number size. With an
                // 80-wide number area it starts at 80 + 4 + 2 = 86.
                string diffChar = diffLine.PrefixForStyle + " ";

                fText = new FormattedText(
                    diffChar, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground);

                var leftOffset = spaceForLineNumbers + textHorizontalMargin + diffPrefixFtHorizontalMargin;

                drawingContext.DrawText(fText, new Point(leftOffset, diffNumberTop));
            }
        }

        /// <summary>
        /// Header rows centre each number in its column and raise it by largeFontAlignment. A
        /// number 14 wide in a 40 column starts at 13 in the first column and 53 in the second.
        /// </summary>
        private void DrawHeaderText(DrawingContext drawingContext, DiffLine diffLine, double lineNumberWidth, double top)
        {
            var typeface = TypeFace;
            FormattedText fText;
            
            var headerNumberTop = top - largeFontAlignment;
            
            if (diffLine.OldLineNumber != null)
            {
                fText = new FormattedText(
                    diffLine.OldLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, GitHubBrushes.MarginForeground);

                var leftOffset = (lineNumberWidth - fText.WidthIncludingTrailingWhitespace) / 2;

                drawingContext.DrawText(fText, new Point(leftOffset, headerNumberTop));
            }

            if (diffLine.NewLineNumber != null)
            {
                fText = new FormattedText(
                    diffLine.NewLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, GitHubBrushes.MarginForeground);

                var leftOffset = lineNumberWidth + ((lineNumberWidth - fText.WidthIncludingTrailingWhitespace) / 2);

                drawingContext.DrawText(fText, new Point(leftOffset, headerNumberTop));
            }
        }

        /// <summary>
        /// Built on first use and then kept, so later changes to the view's style, weight or
        /// stretch don't reach it. TextView must be set by that first use.
        /// </summary>
        private Typeface TypeFace
        {
            get { return typeFace ?? (typeFace = CreateTypeface()); }
        }

        Typeface CreateTypeface()
        {
            var view = TextView;
            // The font family is fixed; only style, weight and stretch come from the text view.
            var fontFamily = new FontFamily("Consolas");
            return new Typeface(
                fontFamily,
                (FontStyle)view.GetValue(TextBlock.FontStyleProperty),
                (FontWeight)view.GetValue(TextBlock.FontWeightProperty),
                (FontStretch)view.GetValue(TextBlock.FontStretchProperty)
            );
        }

        /// <summary>
        /// Forwards the interface call to UIElement.InvalidateVisual, which schedules OnRender to
        /// run again.
        /// </summary>
        void IDiffInfoMargin.InvalidateVisual()
        {
            InvalidateVisual();
        }
    }
}

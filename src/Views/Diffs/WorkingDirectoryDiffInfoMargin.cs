/*
 * Renders a two-column line-number gutter beside an AvalonEdit diff view and lets the mouse toggle
 * which added or deleted lines are included. MeasureOverride sizes the gutter from the DiffLine
 * list in Lines, and it caches the formatted text and the hit area that OnRender and the mouse
 * pipeline read later. Mouse moves, throttled in the constructor, set CurrentHighlightedPoint and
 * IsEdgeSelected. OnRender reads these to tint one line, or the nearest hunk when the pointer is
 * near the border. Presses and drags flip Include flags on the shared DiffLine objects, then
 * Refresh runs the host view model's UpdateIncludeFlag command and redraws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.UI;
using GitHub.ViewModels;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Octokit;
using ReactiveUI;

namespace GitHub.Views.Diffs
{
    public class WorkingDirectoryDiffInfoMargin : AbstractMargin, IDiffInfoMargin
    {
        /// <summary>
        /// Layout constants in device-independent units. The two columns hold the old and the new
        /// line number, and each number gets a text margin on both sides, giving four margins in
        /// all.
        /// </summary>
        private const int columnCount = 2;
        private const int minLineNumbersWidth = 80;
        private const int lineNumberMarginCount = 4;
        private const double textHorizontalMargin = 4.0;

        private const double borderWidth = 4.0;
        private const double edgeMarginRange = 10.0;

        private const int largeFontAlignment = 3;

        private const int diffPrefixFtHorizontalMargin = 2;
        private const int maxSpaceForPrefix = 15;
        private const int spaceForLineNumbersHorizontalMargin = 2;
        private const int dividerLineMarginTop = 1;

        private static readonly Pen nullPen;

        private static readonly double defaultFontSize;

        /// <summary>
        /// Null until the first MeasureOverride with lines. The mouse pipeline filters out moves
        /// while it is null, so nothing can be highlighted before layout.
        /// </summary>
        Nullable<double> calculatedHitArea;
        readonly IUncommittedDiffView host;

        /// <summary>
        /// Pointer position in margin coordinates. It is set by the mouse pipeline, cleared when
        /// the pointer leaves or goes out of range, and read by OnRender and by mouse presses.
        /// </summary>
        public Nullable<Point> CurrentHighlightedPoint { get; set; }
        /// <summary>
        /// True when the pointer is over the right part of the hit area next to the border; a press
        /// then toggles the whole hunk instead of one line.
        /// </summary>
        public Nullable<bool> IsEdgeSelected { get; private set; }

        /// <summary>
        /// AffectsMeasure re-runs MeasureOverride only when a different list is assigned; changing
        /// Include on existing items does not, so Refresh redraws explicitly.
        /// </summary>
        public static readonly DependencyProperty LinesProperty =
            DependencyProperty.Register("Lines", typeof(List<DiffLine>), typeof(WorkingDirectoryDiffInfoMargin),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public List<DiffLine> Lines
        {
            get { return (List<DiffLine>)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Empty or missing lines collapse the margin to zero width, and OnRender then draws
            // nothing, not even the divider.
            if (Lines == null || Lines.Count == 0)
                return new Size(0, 0);

            // Determine line number area width
            var fs = (double)GetValue(TextBlock.FontSizeProperty);
            // Line numbers use the fixed 10pt size from the static constructor, while the diff
            // prefix below follows the control's FontSize. "999" sizes a column for three-digit
            // numbers.
            lineNumberFt = new FormattedText("999", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TypeFace, defaultFontSize, GitHubBrushes.GHTextBrush);

            diffPrefixFt = new FormattedText("+ ", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TypeFace, fs, GitHubBrushes.GHTextBrush);

            // Example: if "999" measures 20 wide, this gives 20*2 + 4*4 = 56, raised to the 80
            // minimum. The hit area then becomes 80 + 4 + 10 = 94.
            var calculatedWidthForLineNumbers = lineNumberFt.Width * columnCount + lineNumberMarginCount * textHorizontalMargin;
            calculatedWidthForLineNumbers = Math.Max(calculatedWidthForLineNumbers, minLineNumbersWidth);

            calculatedHitArea = (calculatedWidthForLineNumbers + borderWidth) + edgeMarginRange;

            // The prefix column is at least 15 wide. If "+ " measures 12, then 12 + 2 = 14 is
            // raised to 15, and the total width is 80 + 4 + 15 = 99.
            var calculatedWidthForPrefix = diffPrefixFt.WidthIncludingTrailingWhitespace + diffPrefixFtHorizontalMargin;
            calculatedWidthForPrefix = Math.Max(calculatedWidthForPrefix, maxSpaceForPrefix);

            var width = calculatedWidthForLineNumbers + borderWidth + calculatedWidthForPrefix;

            return new Size(width, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Lines == null || Lines.Count == 0)
                return;

            // -1 for both bounds means no row is highlighted, because no line index can fall in
            // the range -1..-1.
            var hunkBackgroundStartLine = -1;
            var hunkBackgroundEndLine = -1;
            Nullable<TextViewPosition> p;
            int lineNumberIndex;
            // Maps the pointer to a 0-based index into Lines. A position outside the document, or
            // past the end of Lines, leaves the highlight off.
            if (
                CurrentHighlightedPoint != null && (p = TextView.GetPosition(CurrentHighlightedPoint.Value)) != null &&
                    (lineNumberIndex = p.Value.Line - 1) >= 0 && lineNumberIndex < Lines.Count)
            {
                if (IsEdgeSelected.GetValueOrDefault(false))
                {
                    // Near the border, the whole hunk around the pointer is highlighted. The tuple
                    // holds inclusive start and end indexes, the same range UpdateEntireRange
                    // toggles.
                    var tuple = Lines.ResolveNearestHunk(lineNumberIndex);
                    hunkBackgroundStartLine = tuple.Item1;
                    hunkBackgroundEndLine = tuple.Item2;
                }
                else
                {
                    hunkBackgroundStartLine = lineNumberIndex;
                    hunkBackgroundEndLine = lineNumberIndex;
                }
            }

            // Repeats the measure formula but rounds it, so column edges fall on whole pixels.
            // This relies on lineNumberFt having been set by MeasureOverride.
            var calculatedWidthForLineNumbers = Math.Round((lineNumberFt.Width * columnCount + lineNumberMarginCount * textHorizontalMargin));
            calculatedWidthForLineNumbers = Math.Max(calculatedWidthForLineNumbers, minLineNumbersWidth);

            // Width of one number column. With the 80 minimum, each column is 40 wide, and the
            // divider is drawn at that x.
            var spaceForLineNumbers = Math.Round(calculatedWidthForLineNumbers / columnCount);

            // While AvalonEdit's visual lines are being rebuilt, an empty list is used, so only
            // the divider is drawn this pass.
            var visualLines = TextView.VisualLinesValid ? TextView.VisualLines : new System.Collections.ObjectModel.ReadOnlyCollection<VisualLine>(new List<VisualLine>());
            foreach (var visualLine in visualLines)
            {
                var lineNumber = visualLine.FirstDocumentLine.LineNumber - 1; // 1-based
                // The editor may show more lines than Lines holds; those extra rows get no gutter
                // drawing.
                if (lineNumber >= Lines.Count)
                    continue;

                var isHightlightedLine = lineNumber >= hunkBackgroundStartLine && lineNumber <= hunkBackgroundEndLine;
                var diffLine = Lines[lineNumber];

                var isEditable = diffLine.Style == DiffLineStyle.Added || diffLine.Style == DiffLineStyle.Deleted;

                // Unions the rectangles for visual columns 0 to 1000 into one rect. Its Top and
                // Bottom give the vertical span of the row, including any wrapped parts.
                var rect = BackgroundGeometryBuilder.GetRectsFromVisualSegment(TextView, visualLine, 0, 1000)
                            .Aggregate(Rect.Union);

                DrawBackground(drawingContext, diffLine, rect, isEditable, calculatedWidthForLineNumbers, isHightlightedLine);

                Brush fileDiffForeground;
                switch (diffLine.Style)
                {
                    case DiffLineStyle.Added:
                    case DiffLineStyle.Deleted:
                        fileDiffForeground = GitHubBrushes.MarginChangedLineForeground;
                        break;
                    default:
                        fileDiffForeground = GitHubBrushes.MarginForeground;
                        break;
                }
                // Included or highlighted added/deleted lines use the selected foreground,
                // whatever colour the style chose above.
                if (isEditable)
                {
                    if (diffLine.Include || isHightlightedLine)
                    {
                        fileDiffForeground = GitHubBrushes.MarginSelectedForeground;
                    }
                }

                // The first width passed is one column's width; DrawDiffLineText also receives the
                // full number-area width so it can place the prefix after both columns.
                if (diffLine.Style == DiffLineStyle.Header)
                    DrawHeaderText(drawingContext, diffLine, spaceForLineNumbers, rect.Top + TextView.Options.LinePadding.Top);
                else
                    DrawDiffLineText(drawingContext, diffLine, spaceForLineNumbers, rect.Top + TextView.Options.LinePadding.Top, calculatedWidthForLineNumbers, fileDiffForeground);

                // A style outside these four cases leaves the pen null, which draws no border.
                Pen borderPen = null;
                switch (diffLine.Style)
                {
                    case DiffLineStyle.Header:
                        borderPen = GitHubBrushes.HeaderLineBorder;
                        break;
                    case DiffLineStyle.Context:
                        borderPen = GitHubBrushes.ContextLineBorder;
                        break;
                    case DiffLineStyle.Added:
                        borderPen = diffLine.Include ? GitHubBrushes.EditableIncludedLineBorder
                                    : isHightlightedLine ? GitHubBrushes.EditableHighlightedLineBorder
                                                         : GitHubBrushes.EditableAddLineBorder;
                        break;
                    case DiffLineStyle.Deleted:
                        borderPen = diffLine.Include ? GitHubBrushes.EditableIncludedLineBorder
                                    : isHightlightedLine ? GitHubBrushes.EditableHighlightedLineBorder
                                                         : GitHubBrushes.EditableDeleteLineBorder;
                        break;
                }

                var start = rect.Top;
                var end = rect.Bottom;
                // Centres the vertical border inside the 4-wide strip after the number columns,
                // e.g. at x = 80 + 2 = 82.
                var borderLineX = calculatedWidthForLineNumbers + borderWidth / 2.0;
                drawingContext.DrawLine(borderPen, new Point(borderLineX, start), new Point(borderLineX, end));
            }

            // A single divider between the old and new number columns. It runs from just below the
            // top to the full document height, not only the visible rows.
            var topPoint = new Point(Math.Ceiling(spaceForLineNumbers) +
                                    GitHubBrushes.MarginDividerLine.Thickness / 2.0,
                                    dividerLineMarginTop);

            var bottomPoint =  new Point(topPoint.X, TextView.DocumentHeight);

            drawingContext.DrawLine(
                    GitHubBrushes.MarginDividerLine,
                    topPoint,
                    bottomPoint);
        }

        /// <summary>
        /// lineNumberWidth is one column's width; spaceForLineNumbers is the width of both columns.
        /// Numbers are right-aligned in their column. Example: column 40 and a number 14 wide give
        /// x = 40 - 14 - 4 = 22 for the old number and 80 - 14 - 4 = 62 for the new one.
        /// </summary>
        void DrawDiffLineText(DrawingContext drawingContext, DiffLine diffLine, double lineNumberWidth, double diffNumberTop, double spaceForLineNumbers, Brush fileDiffForeground)
        {
            var typeface = TypeFace;
            var fontSize = (double)GetValue(TextBlock.FontSizeProperty);
            if (diffLine.OldLineNumber != null)
            {
                var ft = new FormattedText(diffLine.OldLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, fileDiffForeground);
                var x = (lineNumberWidth - ft.WidthIncludingTrailingWhitespace - textHorizontalMargin);
                drawingContext.DrawText(ft, new Point(x, diffNumberTop));
            }
            if (diffLine.NewLineNumber != null)
            {
                var ft = new FormattedText(diffLine.NewLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, fileDiffForeground);
                var x = ((columnCount * lineNumberWidth) - ft.WidthIncludingTrailingWhitespace - textHorizontalMargin);
                drawingContext.DrawText(ft, new Point(x, diffNumberTop));
            }

            // Context lines show numbers only; the +/- prefix is drawn only for added and deleted
            // lines.
            if (diffLine.Style == DiffLineStyle.Context)
                return;

            if (diffLine.Style == DiffLineStyle.Added || diffLine.Style == DiffLineStyle.Deleted)
            {
                var foreground = diffLine.Style == DiffLineStyle.Added ? GitHubBrushes.AddedForeground : GitHubBrushes.RemovedForeground;
                var prefix =  diffLine.PrefixForStyle + " ";
                var lft = new FormattedText(prefix, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground);
                // The prefix sits past the border strip, e.g. x = 80 + 4 + 2 = 86.
                var x = spaceForLineNumbers + textHorizontalMargin + diffPrefixFtHorizontalMargin;

                drawingContext.DrawText(lft, new Point(x, diffNumberTop));
            }
        }

        /// <summary>
        /// Header numbers are centred in their columns rather than right-aligned, and raised by
        /// largeFontAlignment so they line up with the header row's text.
        /// </summary>
        void DrawHeaderText(DrawingContext drawingContext, DiffLine diffLine, double lineNumberWidth, double top)
        {
            var typeface = TypeFace;
            var topForNumbers = top - largeFontAlignment;
            if (diffLine.OldLineNumber != null)
            {
                var ft = new FormattedText(diffLine.OldLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, GitHubBrushes.MarginForeground);
                // Example: with column 40 and text 14 wide, x = (40 - 14) / 2 = 13; the new number
                // then goes at 40 + 13 = 53.
                var x = (lineNumberWidth - ft.WidthIncludingTrailingWhitespace) / 2.0;
                drawingContext.DrawText(ft, new Point(x, topForNumbers));
            }
            if (diffLine.NewLineNumber != null)
            {
                var ft = new FormattedText(diffLine.NewLineNumber, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, defaultFontSize, GitHubBrushes.MarginForeground);
                var x = lineNumberWidth + (lineNumberWidth - ft.WidthIncludingTrailingWhitespace) / 2.0;
                drawingContext.DrawText(ft, new Point(x, topForNumbers));
            }
        }

        void DrawBackground(DrawingContext drawingContext, DiffLine diffLine, Rect rect, bool isEditable, double lineNumberWidth, bool isHighlightedRow)
        {
            Brush leftBrush = null;
            Brush rightBrush = null;

            switch (diffLine.Style)
            {
                case DiffLineStyle.Added:
                    leftBrush = GitHubBrushes.AddedMarginBackground;
                    rightBrush = GitHubBrushes.AddedBackground;
                    break;

                case DiffLineStyle.Deleted:
                    leftBrush = GitHubBrushes.RemovedMarginBackground;
                    rightBrush = GitHubBrushes.RemovedBackground;
                    break;

                case DiffLineStyle.Context:
                    leftBrush = GitHubBrushes.ContextMarginBackground;
                    rightBrush = GitHubBrushes.ContextBackground;
                    break;

                case DiffLineStyle.Header:
                    leftBrush = GitHubBrushes.HeaderMarginBackground;
                    rightBrush = GitHubBrushes.HeaderBackground;
                    break;
            }

            // The right rectangle starts at the number area's edge. Its width is ActualWidth minus
            // that edge, so it may extend past the margin and get clipped.
            double leftEdge = lineNumberWidth;
            double rightEdge = ActualWidth - lineNumberWidth;

            // Only the left (number) part changes with selection. A highlighted included line
            // beats a highlighted excluded line, which beats a merely included line; the right
            // part keeps its style colour.
            if (isHighlightedRow && isEditable == true && diffLine.Include)
            {
                leftBrush = GitHubBrushes.SelectedHighlightBrush;
            }
            else if (isHighlightedRow && isEditable == true)
            {
                leftBrush = GitHubBrushes.UnselectedHighlightBrush;
            }
            else if (diffLine.Include)
            {
                leftBrush = GitHubBrushes.SelectedBackground;
            }

            // nullPen is an empty frozen Pen, so the rectangles are filled without an outline.
            drawingContext.DrawRectangle(leftBrush, nullPen, new Rect(0, rect.Top, lineNumberWidth, rect.Height));
            drawingContext.DrawRectangle(rightBrush, nullPen, new Rect(leftEdge, rect.Top, rightEdge, rect.Height));
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public WorkingDirectoryDiffInfoMargin(IUncommittedDiffView host)
        {
            this.host = host;

            // These wrap the control's mouse events as observables. PreviewMouseDown and
            // PreviewMouseUp are used so presses are seen before child elements handle them.
            var mouseLeaveObs = Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(h => MouseLeave += h, h => MouseLeave -= h);
            var mouseMoveEv = Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(h => MouseMove += h, h => MouseMove -= h);
            var mouseDownEvents = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => PreviewMouseDown += h, h => PreviewMouseDown -= h);
            var mouseUpEvents = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => PreviewMouseUp   += h, h => PreviewMouseUp   -= h);

            // Throttle waits until moves pause for 10 ms and delivers only the last position, on
            // the UI thread, so the handlers below can touch visuals directly.
            var moved = mouseMoveEv.Throttle(TimeSpan.FromMilliseconds(edgeMarginRange), RxApp.MainThreadScheduler);
            var edgeMoves = moved.Where(_ => calculatedHitArea != null)
                                 .Select(x => x.EventArgs.GetPosition(this));

            // A move outside the hit area, or over a non-selectable line, clears the highlight,
            // just as leaving the control does.
            var outOfBounds = edgeMoves.Where(_ => calculatedHitArea != null)
                                       .Where(x => !IsPointSelectable(x));

            var mouseOrExit = Observable.Merge(outOfBounds.SelectUnit(), mouseLeaveObs.SelectUnit());

            mouseOrExit.Subscribe(_ =>
            {
                IsEdgeSelected = false;
                CurrentHighlightedPoint = null;
                InvalidateVisual();
            });

            // DistinctUntilChanged drops repeat positions, so an unmoved pointer does not
            // re-trigger the highlight or drag logic.
            var mouseMovementsObs = edgeMoves.Where(IsPointSelectable)
                                             .DistinctUntilChanged();

            // Turns points into 0-based indexes of added or deleted lines. Points off the
            // document, out of range, or over context and header lines produce nothing.
            Func<IObservable<Point>, IObservable<int>> pointsToLines = points => points.Select(x => TextView.GetPosition(x)) // pointsToPosition
            .Where(x => x != null)
            .Select(x => x.GetValueOrDefault())
            .Select(position => position.Line - 1) // positionToIndex
            .Where(lineNumberIndex => lineNumberIndex >= 0 && lineNumberIndex < Lines.Count && IsSelectableLine(lineNumberIndex));

            // The edge zone is the right part of the hit area. With a hit area of 94 the threshold
            // is 94 - 4 - 20 = 70, so x in (70, 94] counts as the edge. Switch keeps only the
            // answer for the latest position.
            var isOverEdge = mouseMovementsObs.Select(position => position.X > (calculatedHitArea.GetValueOrDefault() - borderWidth - edgeMarginRange * 2) ?
                                                                pointsToLines(Observable.Return(position)).Select(IsSelectableLine) :
                                                                Observable.Return(false))
                                              .Switch();

            // Each throttled selectable move publishes its point together with the latest edge
            // flag, then triggers a redraw.
            var pointAndIsOverEdge = mouseMovementsObs.CombineLatest(isOverEdge, (p, b) => new { Point = p, IsEdge = b });

            pointAndIsOverEdge.Subscribe(x =>
            {
                CurrentHighlightedPoint = x.Point;
                IsEdgeSelected = x.IsEdge;
                InvalidateVisual();
            });

            // Each press is marked handled so the editor does not also act on it. The press starts
            // from the highlighted line, then adds each new line the pointer drags over until
            // PreviewMouseUp. Switch drops the previous press's stream, and a press with no
            // highlight is ignored.
            var mouseDownEvents2 = mouseDownEvents.Do(x => x.EventArgs.Handled = true)
                                                 .Where(_ => Lines != null)
                                                 .Where(_ => CurrentHighlightedPoint != null)
                                                 .Select(_ => CurrentHighlightedPoint.GetValueOrDefault())
                                                 .Select(point => pointsToLines(Observable.Return(point)).Select(l => new { Line = l, IsDragging = false })
                                                                                                         .Concat(pointsToLines(mouseMovementsObs).Select(l => new { Line = l, IsDragging = true }))
                                                                                                         .DistinctUntilChanged(x => x.Line)
                                                                                                         .TakeUntil(mouseUpEvents.SelectUnit()))
                                                 .Switch();


            // In edge mode, every line reached by the press or drag toggles the entire hunk
            // containing it.
            mouseDownEvents2.Where(_ => IsEdgeSelected.GetValueOrDefault())
                            .Select(x => x.Line)
                            .Subscribe(UpdateEntireRange);

            // Aggregate is used only for its accumulator. The outer stream never completes, so the
            // seed applies once, and prev carries the last line across presses. That lets a
            // shift-click extend from the previously clicked line.
            mouseDownEvents2.Where(_ => !IsEdgeSelected.GetValueOrDefault())
                            .Aggregate(new { Line = -1, IsDragging = false }, (prev, next) => {

                                var line = next.Line;

                                // Stops a drag update on the line already handled from toggling it
                                // again.
                                if (prev.Line == line && next.IsDragging)
                                    return next;

                                var shiftKeyDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                                if (prev.Line >= 0 && (shiftKeyDown || next.IsDragging))
                                    UpdateSelectedRange(prev.Line, line);
                                else
                                    UpdateSelectedLine(line);

                                return next;
                            })
                            .Subscribe();
        }

        bool IsPointSelectable(Point p)
        {
            // Only x in (0, hitArea] qualifies. Before the first measure the hit area is 0, so no
            // point is selectable.
            if (p.X > 0 && p.X <= calculatedHitArea.GetValueOrDefault(0))
            {
                var lineNumber = PointToLineIndex(p);
                if (lineNumber != null && IsSelectableLine(lineNumber.Value))
                {
                    return true;
                }
            }

            return false;
        }

        int? PointToLineIndex(Point p)
        {
            var pos = TextView.GetPosition(p);
            if (pos == null)
                return null;
            // TextView positions are 1-based; Lines is 0-based.
            var lineNumberIndex = pos.Value.Line - 1; // positionToIndex
            if (lineNumberIndex < 0 || lineNumberIndex >= Lines.Count)
                return null;
            return lineNumberIndex;
        }

        bool IsSelectableLine(int lineNumber)
        {
            // The caller must pass an index already checked against Lines.Count.
            return IsSelectableLine(Lines[lineNumber]);
        }

        bool IsSelectableLine(DiffLine diffLine)
        {
            return diffLine.Style == DiffLineStyle.Added ||
                    diffLine.Style == DiffLineStyle.Deleted;
        }

        /// <summary>
        /// Toggles based on the clicked line. If it was included, every line from the hunk's start
        /// to its end, inclusive, becomes excluded, and otherwise included. No style filter is
        /// applied to lines in that range.
        /// </summary>
        void UpdateEntireRange(int lineNumberIndex)
        {
            var currentState = Lines[lineNumberIndex];
            var include = currentState.Include;

            var tuple = Lines.ResolveNearestHunk(lineNumberIndex);
            var start = tuple.Item1;
            var end = tuple.Item2;
            var hunkSize = end - start + 1;

            Lines.Skip(start).Take(hunkSize).ForEach(line => line.Include = !include);
            Refresh();
        }

        void UpdateSelectedRange(int prev, int next)
        {
            var currentState = Lines[prev];
            var include = currentState.Include;

            var min = Math.Min(prev, next);
            var max = Math.Max(prev, next);
            var size = max - min + 1;
            Lines.Skip(min).Take(size).Where(IsSelectableLine).ForEach(line => line.Include = include);

            Refresh();
        }

        void UpdateSelectedLine(int lineNumberIndex)
        {
            var currentState = Lines[lineNumberIndex];
            currentState.Include = !currentState.Include;

            Refresh();
        }

        /// <summary>
        /// Both steps are needed: the command lets the view model react to the changed Include
        /// flags, and InvalidateVisual redraws, since changing flags does not trigger layout.
        /// </summary>
        void Refresh()
        {
            host.ViewModel.UpdateIncludeFlag.ExecuteAsync().Subscribe();
            InvalidateVisual();
        }

        FormattedText lineNumberFt;
        FormattedText diffPrefixFt;
        Typeface typeFace;

        Typeface TypeFace
        {
            // Created on first use and cached for the margin's lifetime, so it needs TextView to
            // be available at that point.
            get { return typeFace ?? (typeFace = CreateTypeface()); }
        }

        Typeface CreateTypeface()
        {
            var tv = TextView;
            // The family is always Consolas; only style, weight and stretch follow the text view.
            var ff = new FontFamily("Consolas");
            return new Typeface(
                       ff,
                       (FontStyle)tv.GetValue(TextBlock.FontStyleProperty),
                       (FontWeight)tv.GetValue(TextBlock.FontWeightProperty),
                       (FontStretch)tv.GetValue(TextBlock.FontStretchProperty));
        }

        /// <summary>
        /// Explicit interface member, so holders of an IDiffInfoMargin can request a redraw.
        /// </summary>
        void IDiffInfoMargin.InvalidateVisual()
        {
            InvalidateVisual();
        }

        static WorkingDirectoryDiffInfoMargin()
        {
            // Frozen so the shared static pen cannot be modified and can be used across render
            // passes.
            nullPen = new Pen();
            nullPen.Freeze();

            var fsc = new FontSizeConverter();
            // FontSizeConverter turns points into device-independent units: 10pt becomes 10 * 96 /
            // 72 ≈ 13.33.
            defaultFontSize = (double)fsc.ConvertFromString("10pt");
        }
    }
}

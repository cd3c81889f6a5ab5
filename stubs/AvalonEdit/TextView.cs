// Stand-in for AvalonEdit's TextView and its rendering types (ICSharpCode.AvalonEdit.Rendering; AvalonEdit for WPF is
// not served here). There is no real text renderer: every document line is one VisualLine of one fixed height, stacked
// from the top, its text drawn as a single run in the inherited font. Background renderers of the Background layer
// draw under the text and the others over it; line transformers colour the text as it is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer
    {
        Background,
        Text
    }

    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>
    /// Stands for one of the view's built-in inline element generators; this stand-in generates no inline elements.
    /// </summary>
    public sealed class VisualLineElementGenerator
    {
        internal VisualLineElementGenerator()
        {
        }
    }

    public class TextView : FrameworkElement
    {
        TextDocument document;
        ReadOnlyCollection<VisualLine> visualLines;
        Typeface typeface;
        double fontSize;
        double lineHeight;

        public TextView()
        {
            Options = new TextEditorOptions();
            BackgroundRenderers = new List<IBackgroundRenderer>();
            LineTransformers = new List<DocumentColorizingTransformer>();
            // The view starts with three built-in generators: special characters, links and mail links.
            ElementGenerators = new List<VisualLineElementGenerator>
            {
                new VisualLineElementGenerator(), new VisualLineElementGenerator(), new VisualLineElementGenerator()
            };
        }

        internal event EventHandler VisualLinesChanged;

        public TextEditorOptions Options { get; }

        public IList<IBackgroundRenderer> BackgroundRenderers { get; }

        public IList<DocumentColorizingTransformer> LineTransformers { get; }

        public IList<VisualLineElementGenerator> ElementGenerators { get; }

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                    document.TextChanged -= OnDocumentTextChanged;
                document = value;
                document.TextChanged += OnDocumentTextChanged;
                Redraw();
            }
        }

        public bool VisualLinesValid
        {
            get { return visualLines != null; }
        }

        public ReadOnlyCollection<VisualLine> VisualLines
        {
            get
            {
                if (visualLines == null)
                    BuildVisualLines();
                return visualLines;
            }
        }

        public double DocumentHeight
        {
            get
            {
                var lines = VisualLines;
                return lines.Count * lineHeight;
            }
        }

        /// <summary>
        /// All layers are drawn in one pass, so any layer redraws the whole view.
        /// </summary>
        public void InvalidateLayer(KnownLayer knownLayer)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// The position of the line under a point in the view's coordinates; null below the last line or above the first.
        /// </summary>
        public TextViewPosition? GetPosition(Point visualPosition)
        {
            var lines = VisualLines;
            var index = (int)Math.Floor(visualPosition.Y / lineHeight);
            if (visualPosition.Y < 0 || index >= lines.Count)
                return null;
            return new TextViewPosition(lines[index].FirstDocumentLine.LineNumber);
        }

        internal double SpaceWidth { get; private set; }

        internal FormattedText CreateText(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize,
                (Brush)GetValue(TextBlock.ForegroundProperty), VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        void OnDocumentTextChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextBlock.FontFamilyProperty || e.Property == TextBlock.FontSizeProperty ||
                e.Property == TextBlock.FontStyleProperty || e.Property == TextBlock.FontWeightProperty ||
                e.Property == TextBlock.FontStretchProperty || e.Property == TextBlock.ForegroundProperty)
                Redraw();
        }

        void Redraw()
        {
            visualLines = null;
            InvalidateMeasure();
            InvalidateVisual();
            VisualLinesChanged?.Invoke(this, EventArgs.Empty);
        }

        void BuildVisualLines()
        {
            typeface = new Typeface(
                (FontFamily)GetValue(TextBlock.FontFamilyProperty),
                (FontStyle)GetValue(TextBlock.FontStyleProperty),
                (FontWeight)GetValue(TextBlock.FontWeightProperty),
                (FontStretch)GetValue(TextBlock.FontStretchProperty));
            fontSize = (double)GetValue(TextBlock.FontSizeProperty);
            lineHeight = Math.Ceiling(typeface.FontFamily.LineSpacing * fontSize) + Options.LinePadding.Top + Options.LinePadding.Bottom;
            SpaceWidth = CreateText(" ").WidthIncludingTrailingWhitespace;

            var lines = new List<VisualLine>();
            if (document != null)
            {
                foreach (var line in document.Lines)
                    lines.Add(new VisualLine(this, line, CreateText(document.GetText(line)), lines.Count * lineHeight, lineHeight));
            }
            visualLines = lines.AsReadOnly();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var lines = VisualLines;
            var width = lines.Select(x => x.Text.WidthIncludingTrailingWhitespace).DefaultIfEmpty().Max();
            return new Size(width, lines.Count * lineHeight);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var lines = VisualLines;
            foreach (var renderer in BackgroundRenderers.Where(x => x.Layer == KnownLayer.Background))
                renderer.Draw(this, drawingContext);

            var foreground = (Brush)GetValue(TextBlock.ForegroundProperty);
            foreach (var line in lines)
            {
                if (line.Text.Text.Length > 0)
                {
                    line.Text.SetForegroundBrush(foreground);
                    foreach (var transformer in LineTransformers)
                        transformer.Colorize(line.FirstDocumentLine, line.Text);
                }
                drawingContext.DrawText(line.Text, new Point(0, line.VisualTop + Options.LinePadding.Top));
            }

            foreach (var renderer in BackgroundRenderers.Where(x => x.Layer != KnownLayer.Background))
                renderer.Draw(this, drawingContext);
        }
    }

    public sealed class VisualLine
    {
        readonly TextView textView;

        internal VisualLine(TextView textView, DocumentLine firstDocumentLine, FormattedText text, double visualTop, double height)
        {
            this.textView = textView;
            FirstDocumentLine = firstDocumentLine;
            Text = text;
            VisualTop = visualTop;
            Height = height;
        }

        public DocumentLine FirstDocumentLine { get; }

        internal FormattedText Text { get; }

        internal double VisualTop { get; }

        internal double Height { get; }

        /// <summary>
        /// Every character is one visual column here (nothing is folded or replaced), so a column is the offset in the
        /// line, kept within the line.
        /// </summary>
        public int GetVisualColumn(int relativeTextOffset)
        {
            return Math.Max(0, Math.Min(relativeTextOffset, FirstDocumentLine.Length));
        }

        /// <summary>
        /// The x of a visual column; columns past the end of the text are spaces.
        /// </summary>
        internal double GetVisualX(int visualColumn)
        {
            var inText = Math.Max(0, Math.Min(visualColumn, Text.Text.Length));
            var x = inText == Text.Text.Length
                ? Text.WidthIncludingTrailingWhitespace
                : textView.CreateText(Text.Text.Substring(0, inText)).WidthIncludingTrailingWhitespace;
            return x + (visualColumn - inText) * textView.SpaceWidth;
        }
    }

    public static class BackgroundGeometryBuilder
    {
        /// <summary>
        /// The rectangle that the visual columns from startVC up to endVC take in the line (a line is never wrapped
        /// here, so there is at most one).
        /// </summary>
        public static IEnumerable<Rect> GetRectsFromVisualSegment(TextView textView, VisualLine line, int startVC, int endVC)
        {
            var left = line.GetVisualX(startVC);
            var right = line.GetVisualX(endVC);
            if (right > left)
                yield return new Rect(left, line.VisualTop, right - left, line.Height);
        }
    }
}

// Stand-in for AvalonEdit's DocumentColorizingTransformer, VisualLineElement and its text run properties
// (ICSharpCode.AvalonEdit.Rendering; AvalonEdit for WPF is not served here). A subclass colours parts of each document
// line; the TextView applies the changes to the line's text as it draws it.
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public abstract class DocumentColorizingTransformer
    {
        DocumentLine currentLine;
        FormattedText currentText;

        internal void Colorize(DocumentLine line, FormattedText text)
        {
            currentLine = line;
            currentText = text;
            ColorizeLine(line);
        }

        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>
        /// Changes the text between two document offsets; the part outside the line being drawn is left alone.
        /// </summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            var element = new VisualLineElement();
            action(element);

            var start = Math.Max(startOffset - currentLine.Offset, 0);
            var end = Math.Min(endOffset - currentLine.Offset, currentLine.Length);
            var brush = element.TextRunProperties.ForegroundBrush;
            if (end > start && brush != null)
                currentText.SetForegroundBrush(brush, start, end - start);
        }
    }

    public sealed class VisualLineElement
    {
        internal VisualLineElement()
        {
            TextRunProperties = new VisualLineElementTextRunProperties();
        }

        public VisualLineElementTextRunProperties TextRunProperties { get; }
    }

    public sealed class VisualLineElementTextRunProperties
    {
        internal Brush ForegroundBrush { get; private set; }

        public void SetForegroundBrush(Brush foregroundBrush)
        {
            ForegroundBrush = foregroundBrush;
        }
    }
}

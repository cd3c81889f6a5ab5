// Stand-in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document; AvalonEdit for WPF is not served here):
// the text and its lines. A line ends at "\r\n", "\n" or "\r"; line numbers start at 1, offsets count from the start
// of the text, and a line's length leaves out its delimiter.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument
    {
        string text = "";
        ReadOnlyCollection<DocumentLine> lines = SplitLines("");

        internal event EventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                lines = SplitLines(text);
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IList<DocumentLine> Lines
        {
            get { return lines; }
        }

        internal string GetText(DocumentLine line)
        {
            return text.Substring(line.Offset, line.Length);
        }

        static ReadOnlyCollection<DocumentLine> SplitLines(string text)
        {
            var result = new List<DocumentLine>();
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c != '\r' && c != '\n')
                    continue;

                result.Add(new DocumentLine(result.Count + 1, start, i - start));
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                start = i + 1;
            }
            // The text after the last delimiter is a line too, empty when the text ends with one.
            result.Add(new DocumentLine(result.Count + 1, start, text.Length - start));
            return result.AsReadOnly();
        }
    }

    public sealed class DocumentLine
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; }

        public int Offset { get; }

        public int Length { get; }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GitHub.UI
{
    /// <summary>
    /// A rich text box whose content is read and written as plain text through Text (one
    /// paragraph), and that shows PromptText while it is empty.
    /// </summary>
    public class PromptRichTextBox : RichTextBox
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(PromptRichTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PromptRichTextBox)d).OnTextPropertyChanged((string)e.NewValue)));

        public static readonly DependencyProperty PromptTextProperty = DependencyProperty.Register(
            "PromptText", typeof(string), typeof(PromptRichTextBox),
            new PropertyMetadata(null, (d, e) => ((PromptRichTextBox)d).UpdatePrompt()));

        readonly TextBlock prompt;
        /// <summary>
        /// Set while Text and the document are copied into each other, so each copy does not
        /// trigger the other.
        /// </summary>
        bool syncing;

        public PromptRichTextBox()
        {
            prompt = PromptTextBox.CreatePrompt(this);
            OverlayAdorner.Attach(this, prompt);
            UpdatePrompt();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string PromptText
        {
            get { return (string)GetValue(PromptTextProperty); }
            set { SetValue(PromptTextProperty, value); }
        }

        /// <summary>
        /// The caret as a character index into Text.
        /// </summary>
        internal int CaretIndex
        {
            // TextRange.Text puts "\r\n" at paragraph breaks. With the single paragraph Text
            // writes, this matches an index into Text.
            get { return new TextRange(Document.ContentStart, CaretPosition).Text.Length; }
            // An index past the end puts the caret at the end of the document.
            set { CaretPosition = PositionAt(value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!syncing)
            {
                syncing = true;
                SetCurrentValue(TextProperty, DocumentText());
                syncing = false;
            }
            // Runs on both paths, so the prompt also follows edits made while syncing.
            UpdatePrompt();
            base.OnTextChanged(e);
        }

        void OnTextPropertyChanged(string text)
        {
            if (syncing)
                return;
            syncing = true;
            // The whole document is replaced by one paragraph with one run. Any formatting is
            // lost, and line breaks in the text stay inside that run.
            Document.Blocks.Clear();
            Document.Blocks.Add(new Paragraph(new Run(text ?? string.Empty)));
            // The caret goes to the end of the new text.
            CaretPosition = Document.ContentEnd;
            syncing = false;
            UpdatePrompt();
        }

        /// <summary>
        /// The document's text without the line break that closes its last paragraph.
        /// </summary>
        string DocumentText()
        {
            var text = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
            // A paragraph holding "abc" reads as "abc\r\n" and gives "abc".
            return text.EndsWith("\r\n", System.StringComparison.Ordinal) ? text.Substring(0, text.Length - 2) : text;
        }

        TextPointer PositionAt(int index)
        {
            var pointer = Document.ContentStart;
            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    var length = pointer.GetTextRunLength(LogicalDirection.Forward);
                    // An index equal to the run's length gives the end of that run.
                    if (index <= length)
                        return pointer.GetPositionAtOffset(index);
                    index -= length;
                }
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
            return Document.ContentEnd;
        }

        void UpdatePrompt()
        {
            prompt.Text = PromptText;
            // The prompt shows only when Text is empty and there is a prompt to show.
            prompt.Visibility = string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(PromptText)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}

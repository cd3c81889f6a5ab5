// Stand-in for AvalonEdit's TextEditor, TextEditorOptions and TextViewPosition (ICSharpCode.AvalonEdit; AvalonEdit for
// WPF is not served here). The editor shows its text read-only: a TextArea (left margins beside a TextView) inside a
// scroll viewer. It has no caret, selection or editing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        static TextEditor()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetBinding(ContentControl.ContentProperty, new Binding("TextArea") { RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(scrollViewer);
            TemplateProperty.OverrideMetadata(typeof(TextEditor),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(TextEditor)) { VisualTree = border }));
        }

        public TextEditor()
        {
            TextArea = new TextArea();
            TextArea.TextView.Document = new TextDocument();
        }

        public TextArea TextArea { get; }

        public string Text
        {
            get { return TextArea.TextView.Document.Text; }
            set { TextArea.TextView.Document.Text = value; }
        }
    }

    public class TextEditorOptions
    {
        /// <summary>
        /// Space above and below the text of every line, inside the line's height.
        /// </summary>
        public Thickness LinePadding { get; set; }
    }

    public struct TextViewPosition
    {
        public TextViewPosition(int line)
        {
            Line = line;
        }

        /// <summary>
        /// The document line number, from 1.
        /// </summary>
        public int Line { get; }
    }
}

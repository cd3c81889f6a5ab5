/*
 * Builds AvalonEdit editors for diff views. Each editor gets a background renderer and a line
 * transformer tied to the host, and a left margin chosen by the host type. It also gets flat
 * selection styling, an invisible caret, and no caret-navigation keys that lack modifiers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GitHub.UI;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;

namespace GitHub.Views.Diffs
{
    public static class TextEditorFactory
    {
        /// <summary>
        /// Frozen in the static constructor, so a single transparent brush is shared by every
        /// editor.
        /// </summary>
        private static readonly SolidColorBrush CaretBrush;

        static TextEditorFactory()
        {
            CaretBrush = new SolidColorBrush(Colors.Transparent);
            CaretBrush.Freeze();
        }

        /// <summary>
        /// Uncommitted diffs get a margin built from the host; which overload runs depends on the
        /// argument's static type.
        /// </summary>
        public static TextEditor Create(IUncommittedDiffView host)
        {
            var leftMargin = new WorkingDirectoryDiffInfoMargin(host);
            return Create(host, leftMargin);
        }

        public static TextEditor Create(ITextDiffView host)
        {
            return Create(host, new DiffInfoMargin());
        }

        static TextEditor Create(ITextDiffView host, UIElement leftMargin)
        {
            var textView = new TextEditor();
            textView.TextArea.TextView.BackgroundRenderers.Add(new DiffLineBackgroundRenderer(host));
            textView.TextArea.LeftMargins.Add(leftMargin);
            textView.TextArea.SelectionCornerRadius = 0;
            textView.TextArea.SelectionBrush = GitHubBrushes.SelectionBrush;
            textView.TextArea.SelectionBorder = new Pen(GitHubBrushes.SelectionBrush, 1);
            textView.TextArea.Caret.CaretBrush = CaretBrush;
            // Removes the entry at index 1 twice, which drops the two generators that first stood
            // at positions 1 and 2.
            textView.TextArea.TextView.ElementGenerators.RemoveAt(1);
            textView.TextArea.TextView.ElementGenerators.RemoveAt(1);
            textView.TextArea.TextView.LineTransformers.Add(new DiffLineTransformer(host));

            RemoveKeyHandlers(textView);
            return textView;
        }

        static void RemoveKeyHandlers(TextEditor textView)
        {
            var caretHandler = textView.TextArea.DefaultInputHandler.CaretNavigation;
            // Only bindings without modifier keys are taken, so combinations such as Ctrl+arrow
            // still work. ToList copies them so the collection can be changed inside the loop.
            var bindings = caretHandler.InputBindings.OfType<KeyBinding>()
                .Where(x => x.Modifiers == ModifierKeys.None).ToList();

            foreach (var binding in bindings)
            {
                caretHandler.InputBindings.Remove(binding);
            }
        }
    }
}

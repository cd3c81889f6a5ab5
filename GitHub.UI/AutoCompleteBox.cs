/*
 * Mirrors the inner editor's text into the Text dependency property and back, with the syncing
 * flag stopping each direction from echoing the other. Each text change made while the editor has
 * focus disposes the previous advisor subscription and subscribes again with the current text and
 * caret; results are marshalled to the dispatcher and shown in a popup list under the control. The
 * offset of the shown result is stored so that a later insertion knows where the replaced word
 * starts. Arrow, Enter, Tab and Escape keys are intercepted in the preview phase only while the
 * popup is open. Editor access goes through EditorText and CaretIndex, which understand TextBox
 * and PromptRichTextBox content; any other content reads as empty text with caret 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace GitHub.UI
{
    /// <summary>
    /// Wraps a text box (its content: a TextBox or PromptRichTextBox; a PromptTextBox when none
    /// is given) and, while the user types, asks Advisor for completions of the word at the caret
    /// and lists them under the box. Up/Down pick one, Enter or Tab (or a click) insert it and
    /// Escape closes the list. Text is the text of the inner box.
    /// </summary>
    public class AutoCompleteBox : ContentControl
    {
        public static readonly DependencyProperty AdvisorProperty = DependencyProperty.Register(
            "Advisor", typeof(IAutoCompleteAdvisor), typeof(AutoCompleteBox));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((AutoCompleteBox)d).OnTextPropertyChanged((string)e.NewValue)));

        readonly ListBox suggestionList;
        readonly Popup popup;
        /// <summary>
        /// Disposed before each new request, so only the latest request keeps delivering results.
        /// </summary>
        IDisposable suggestionsSubscription;
        /// <summary>
        /// Start of the text that the selected suggestion replaces, taken from the last result that
        /// was shown.
        /// </summary>
        int completionOffset;
        /// <summary>
        /// True while text is being copied between the editor and the Text property, so the change
        /// that copy raises is not copied back or taken as typing.
        /// </summary>
        bool syncing;

        public AutoCompleteBox()
        {
            // The empty Binding gives each row's SimpleViewModelViewHost the suggestion itself as
            // its ViewModel, so each suggestion is drawn by whatever view that host finds for it.
            var itemTemplate = new DataTemplate();
            var host = new FrameworkElementFactory(typeof(SimpleViewModelViewHost));
            host.SetBinding(SimpleViewModelViewHost.ViewModelProperty, new Binding());
            itemTemplate.VisualTree = host;

            // Not focusable, so keyboard focus stays in the editor: typing continues and the keys
            // reach OnPreviewKeyDown.
            suggestionList = new ListBox { MaxHeight = 200, ItemTemplate = itemTemplate, Focusable = false };
            // The mouse press has already selected the clicked row when the button comes up, so
            // the clicked suggestion is the one inserted.
            suggestionList.PreviewMouseLeftButtonUp += (s, e) => InsertSelectedSuggestion();
            popup = new Popup
            {
                Child = suggestionList,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            // Default editor; setting Content raises OnContentChanged, which hooks its TextChanged
            // event.
            Content = new PromptTextBox();
        }

        public IAutoCompleteAdvisor Advisor
        {
            get { return (IAutoCompleteAdvisor)GetValue(AdvisorProperty); }
            set { SetValue(AdvisorProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return popup.IsOpen; }
        }

        /// <summary>
        /// The inner text box.
        /// </summary>
        public IAutoCompleteTextInput InputElement
        {
            // A new wrapper is made on each call, but it reads Content whenever it is used, so it
            // follows later content changes.
            get { return new TextInput(this); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // The old editor is unhooked so that it no longer drives Text once it has been
            // replaced.
            var oldEditor = oldContent as TextBoxBase;
            if (oldEditor != null)
                oldEditor.TextChanged -= OnEditorTextChanged;
            var newEditor = newContent as TextBoxBase;
            if (newEditor != null)
            {
                newEditor.TextChanged += OnEditorTextChanged;
                // Called with null arguments to copy the new editor's text into Text at once; it
                // also asks for suggestions if that editor already has focus.
                OnEditorTextChanged(newEditor, null);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsDropDownOpen)
            {
                switch (e.Key)
                {
                    case Key.Down:
                        // Clamped to the last row: with 3 suggestions, Down at index 2 stays at 2.
                        suggestionList.SelectedIndex = Math.Min(suggestionList.SelectedIndex + 1, suggestionList.Items.Count - 1);
                        e.Handled = true;
                        break;
                    case Key.Up:
                        // Clamped to the first row, so Up at index 0 stays at 0.
                        suggestionList.SelectedIndex = Math.Max(suggestionList.SelectedIndex - 1, 0);
                        e.Handled = true;
                        break;
                    case Key.Enter:
                    // Handled, so the editor neither gets a new line nor moves focus to the next
                    // control.
                    case Key.Tab:
                        InsertSelectedSuggestion();
                        e.Handled = true;
                        break;
                    case Key.Escape:
                        CloseSuggestions();
                        e.Handled = true;
                        break;
                }
            }
            // Base handling runs for every key, including the ones marked handled above.
            base.OnPreviewKeyDown(e);
        }

        void OnEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            if (syncing)
                return;
            syncing = true;
            // SetCurrentValue updates Text without removing a binding set on it.
            SetCurrentValue(TextProperty, EditorText);
            syncing = false;

            var editor = Content as UIElement;
            if (editor != null && editor.IsKeyboardFocusWithin)
                RequestSuggestions();
        }

        void OnTextPropertyChanged(string text)
        {
            if (syncing)
                return;
            syncing = true;
            EditorText = text ?? string.Empty;
            syncing = false;
        }

        void RequestSuggestions()
        {
            if (suggestionsSubscription != null)
                suggestionsSubscription.Dispose();
            var advisor = Advisor;
            if (advisor == null)
            {
                CloseSuggestions();
                return;
            }

            // The result may arrive on any thread, so BeginInvoke moves ShowSuggestions onto the
            // control's UI thread.
            suggestionsSubscription = advisor.GetAutoCompletionSuggestions(EditorText, CaretIndex)
                .Subscribe(result => Dispatcher.BeginInvoke(new Action(() => ShowSuggestions(result))));
        }

        void ShowSuggestions(AutoCompleteResult result)
        {
            // A null result or an empty list closes the popup rather than showing an empty one.
            if (result == null || result.Suggestions == null || result.Suggestions.Count == 0)
            {
                CloseSuggestions();
                return;
            }
            completionOffset = result.Offset;
            suggestionList.ItemsSource = result.Suggestions;
            // The first suggestion is preselected so that Enter or Tab right after the list opens
            // inserts it.
            suggestionList.SelectedIndex = 0;
            popup.IsOpen = true;
        }

        void CloseSuggestions()
        {
            popup.IsOpen = false;
            suggestionList.ItemsSource = null;
        }

        /// <summary>
        /// Replaces the text from the completion's start up to the caret with the chosen
        /// suggestion and a space, and puts the caret after them.
        /// </summary>
        void InsertSelectedSuggestion()
        {
            var suggestion = suggestionList.SelectedItem;
            var text = EditorText;
            // Clamped so that Substring(caret) stays in range even if the editor reports a caret
            // past the end of its text.
            var caret = Math.Min(CaretIndex, text.Length);
            // The list closes before the checks, so it closes even when nothing is inserted.
            CloseSuggestions();
            // Substring needs the offset to be no greater than the caret.
            if (suggestion == null || completionOffset > caret)
                return;

            // With text "hi @mo there", caret 6 and offset 3, choosing "@mona" gives "hi " +
            // "@mona " + " there", and the caret goes to 3 + 6 = 9.
            var insert = suggestion + " ";
            // Set while writing the editor, so its TextChanged neither copies half-done text nor
            // asks for suggestions for the word just inserted; Text is set directly afterwards
            // instead.
            syncing = true;
            EditorText = text.Substring(0, completionOffset) + insert + text.Substring(caret);
            syncing = false;
            SetCurrentValue(TextProperty, EditorText);
            CaretIndex = completionOffset + insert.Length;
            var editor = Content as UIElement;
            if (editor != null)
                editor.Focus();
        }

        string EditorText
        {
            get
            {
                // TextBox content is checked first, then PromptRichTextBox.
                var textBox = Content as TextBox;
                if (textBox != null)
                    return textBox.Text;
                var richTextBox = Content as PromptRichTextBox;
                return richTextBox != null ? richTextBox.Text : string.Empty;
            }
            set
            {
                var textBox = Content as TextBox;
                if (textBox != null)
                    textBox.Text = value;
                var richTextBox = Content as PromptRichTextBox;
                if (richTextBox != null)
                    richTextBox.Text = value;
            }
        }

        sealed class TextInput : IAutoCompleteTextInput
        {
            readonly AutoCompleteBox owner;

            public TextInput(AutoCompleteBox owner)
            {
                this.owner = owner;
            }

            public UIElement Control
            {
                get { return owner.Content as UIElement; }
            }

            public string Text
            {
                get { return owner.EditorText; }
            }

            /// <summary>
            /// A rich text box only moves its caret to the position.
            /// </summary>
            public void Select(int position, int length)
            {
                // Only TextBox content can select a range; any other content just moves the caret
                // to position.
                var textBox = owner.Content as TextBox;
                if (textBox != null)
                    textBox.Select(position, length);
                else
                    owner.CaretIndex = position;
            }
        }

        /// <summary>
        /// Reads and writes the caret of the same content types as EditorText; for other content it
        /// reads 0 and ignores writes.
        /// </summary>
        int CaretIndex
        {
            get
            {
                var textBox = Content as TextBox;
                if (textBox != null)
                    return textBox.CaretIndex;
                var richTextBox = Content as PromptRichTextBox;
                return richTextBox != null ? richTextBox.CaretIndex : 0;
            }
            set
            {
                var textBox = Content as TextBox;
                if (textBox != null)
                    textBox.CaretIndex = value;
                var richTextBox = Content as PromptRichTextBox;
                if (richTextBox != null)
                    richTextBox.CaretIndex = value;
            }
        }
    }
}

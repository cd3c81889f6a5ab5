using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GitHub.UI
{
    /// <summary>
    /// A text box that shows PromptText in a dimmed brush while it is empty.
    /// </summary>
    public class PromptTextBox : TextBox
    {
        public static readonly DependencyProperty PromptTextProperty = DependencyProperty.Register(
            "PromptText", typeof(string), typeof(PromptTextBox),
            new PropertyMetadata(null, (d, e) => ((PromptTextBox)d).UpdatePrompt()));

        readonly TextBlock prompt;

        public PromptTextBox()
        {
            prompt = CreatePrompt(this);
            OverlayAdorner.Attach(this, prompt);
            UpdatePrompt();
        }

        public string PromptText
        {
            get { return (string)GetValue(PromptTextProperty); }
            set { SetValue(PromptTextProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            UpdatePrompt();
            base.OnTextChanged(e);
        }

        void UpdatePrompt()
        {
            prompt.Text = PromptText;
            prompt.Visibility = string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(PromptText)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// The prompt sits where the first character would be (inside the border and padding, plus
        /// the editor's own 2 pixel inset) in the box's font. Both are read when the box is loaded,
        /// after its style has been applied; the overlay does not inherit them from the box.
        /// </summary>
        internal static TextBlock CreatePrompt(Control box)
        {
            var prompt = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = Brushes.Gray,
            };
            box.Loaded += (s, e) =>
            {
                prompt.Margin = new Thickness(
                    box.BorderThickness.Left + box.Padding.Left + 2,
                    box.BorderThickness.Top + box.Padding.Top,
                    0, 0);
                prompt.FontFamily = box.FontFamily;
                prompt.FontSize = box.FontSize;
            };
            return prompt;
        }
    }
}

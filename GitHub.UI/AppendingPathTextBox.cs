/*
 * Keeps a two-way bound parent folder path in step with text that shows that parent joined to a
 * child folder name. While the box has keyboard focus, each text change writes the typed text,
 * with any trailing separator plus child name removed, back into ParentFolderPath. When focus is
 * lost, or when either property changes while the box is unfocused, the text is rebuilt from both
 * properties. The editing flag stops the loop in which setting Text raises OnTextChanged and
 * setting ParentFolderPath raises OnPathChanged, each feeding back into the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// Shows ParentFolderPath with ChildFolderName appended as one path. What the user types is
    /// taken as the parent folder: when the text still ends with the child folder name, that end
    /// is cut off first. While the user types, the text is left as typed; the child name is
    /// appended again when the box loses focus.
    /// </summary>
    public class AppendingPathTextBox : PromptTextBox
    {
        public static readonly DependencyProperty ParentFolderPathProperty = DependencyProperty.Register(
            "ParentFolderPath", typeof(string), typeof(AppendingPathTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPathChanged));

        public static readonly DependencyProperty ChildFolderNameProperty = DependencyProperty.Register(
            "ChildFolderName", typeof(string), typeof(AppendingPathTextBox),
            new PropertyMetadata(string.Empty, OnPathChanged));

        /// <summary>
        /// True only while this box is itself writing Text or ParentFolderPath, so both change
        /// handlers skip the echo of their own write.
        /// </summary>
        bool editing;

        public string ParentFolderPath
        {
            get { return (string)GetValue(ParentFolderPathProperty); }
            set { SetValue(ParentFolderPathProperty, value); }
        }

        public string ChildFolderName
        {
            get { return (string)GetValue(ChildFolderNameProperty); }
            set { SetValue(ChildFolderNameProperty, value); }
        }

        static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AppendingPathTextBox)d;
            // Skipped while focused, so a binding update to either property never overwrites text
            // the user is still typing.
            if (!box.editing && !box.IsKeyboardFocusWithin)
                box.ShowFullPath();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!editing && IsKeyboardFocusWithin)
            {
                editing = true;
                // SetCurrentValue keeps the two-way binding in place instead of replacing it with
                // a local value. With child "repo", typed "C:\src\repo" stores "C:\src"; typed
                // "C:\other" stores "C:\other" unchanged.
                SetCurrentValue(ParentFolderPathProperty, ParentOf(Text));
                editing = false;
            }
            base.OnTextChanged(e);
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowFullPath();
        }

        void ShowFullPath()
        {
            // The caret is saved because assigning Text moves it, and it is clamped afterwards
            // because the rebuilt text may be shorter than the typed one.
            var caret = CaretIndex;
            editing = true;
            Text = Join(ParentFolderPath, ChildFolderName);
            editing = false;
            CaretIndex = Math.Min(caret, Text.Length);
        }

        string ParentOf(string text)
        {
            var child = ChildFolderName;
            if (string.IsNullOrEmpty(child))
                return text;
            // With separator '\' and child "repo" the suffix is "\repo": "C:\src\REPO" matches,
            // ignoring case, and gives "C:\src", while "C:\srcrepo" has no separator before the
            // name and is kept whole.
            var suffix = System.IO.Path.DirectorySeparatorChar + child;
            return text.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                ? text.Substring(0, text.Length - suffix.Length)
                : text;
        }

        static string Join(string parent, string child)
        {
            if (string.IsNullOrEmpty(child))
                return parent ?? string.Empty;
            if (string.IsNullOrEmpty(parent))
                return child;
            // Trailing separators are trimmed so that "C:\src\" and "repo" give "C:\src\repo"
            // rather than a doubled separator.
            return parent.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar + child;
        }
    }
}

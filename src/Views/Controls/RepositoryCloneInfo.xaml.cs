/*
 * Shows a repository's title, a progress bar and an optional progress line. Each of four
 * dependency properties has a change callback that copies the new value straight onto its named
 * child. Because of this, a binding or a direct set updates the display without any binding inside
 * the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// A repository being cloned or dropped in: a title, the progress in percent and, when
    /// ShowProgressText is set, the progress text.
    /// </summary>
    public partial class RepositoryCloneInfo : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(RepositoryCloneInfo),
            new PropertyMetadata(null, (d, e) => ((RepositoryCloneInfo)d).titleText.Text = (string)e.NewValue));

        /// <summary>
        /// Nothing here limits the value; the progress bar coerces it into its own Minimum..Maximum
        /// range when it draws.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register(
            "ProgressValue", typeof(int), typeof(RepositoryCloneInfo),
            new PropertyMetadata(0, (d, e) => ((RepositoryCloneInfo)d).progressBar.Value = (int)e.NewValue));

        public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.Register(
            "ProgressText", typeof(string), typeof(RepositoryCloneInfo),
            new PropertyMetadata(null, (d, e) => ((RepositoryCloneInfo)d).progressText.Text = (string)e.NewValue));

        /// <summary>
        /// Only this flag changes visibility, so text set while it is false is kept on the child
        /// and appears once the flag turns true.
        /// </summary>
        public static readonly DependencyProperty ShowProgressTextProperty = DependencyProperty.Register(
            "ShowProgressText", typeof(bool), typeof(RepositoryCloneInfo),
            new PropertyMetadata(false, (d, e) => ((RepositoryCloneInfo)d).progressText.Visibility =
                (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public RepositoryCloneInfo()
        {
            InitializeComponent();
            // A change callback fires only when a value differs from the old one, and
            // ShowProgressText starts at false. Without this line the text would stay however the
            // markup left it until the flag is first set to true.
            progressText.Visibility = Visibility.Collapsed;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public string ProgressText
        {
            get { return (string)GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }

        public bool ShowProgressText
        {
            get { return (bool)GetValue(ShowProgressTextProperty); }
            set { SetValue(ShowProgressTextProperty, value); }
        }
    }
}

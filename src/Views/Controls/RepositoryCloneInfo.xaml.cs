using System.Windows;
using System.Windows.Controls;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// A title over a progress bar (0 to 100) and, when asked, the progress text: the clone in
    /// progress, or the link being dropped to clone.
    /// </summary>
    public partial class RepositoryCloneInfo : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(RepositoryCloneInfo), new PropertyMetadata(null));
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register(
            "ProgressValue", typeof(int), typeof(RepositoryCloneInfo), new PropertyMetadata(0));
        public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.Register(
            "ProgressText", typeof(string), typeof(RepositoryCloneInfo), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowProgressTextProperty = DependencyProperty.Register(
            "ShowProgressText", typeof(bool), typeof(RepositoryCloneInfo), new PropertyMetadata(false));

        public RepositoryCloneInfo()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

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

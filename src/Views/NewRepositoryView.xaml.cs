/*
 * Code-behind for the new repository form: after loading its markup, it passes three groups of
 * elements to UseParallaxLoadEffect and, once the view has loaded, puts the caret at the end of
 * the repository name box. The private fields name the form's controls and carry SuppressMessage
 * attributes so the unused-private-field analysis rule does not flag them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using System.Reactive.Disposables;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;

namespace GitHub.Views
{
    public partial class NewRepositoryView : UserControl
    {
        public NewRepositoryView()
        {
            InitializeComponent();

            // The element groups go in this order: the heading label, then the push checkbox, then
            // the path description text.
            this.UseParallaxLoadEffect(
                new List<FrameworkElement> { NewRepoLabel },
                new List<FrameworkElement> { PushToGitHub },
                new List<FrameworkElement> { PathDescriptiveText });

            // Focus is set in the Loaded handler, and the caret then goes after any existing text
            // with nothing selected, so a name of "my-repo" gives SelectionStart 7 and
            // SelectionLength 0.
            Loaded += (s,e) =>
                {
                    RepositoryName.Focus();
                    RepositoryName.SelectionStart = RepositoryName.Text.Length;
                    RepositoryName.SelectionLength = 0;
                };
        }

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        TextBlock NewRepoLabel;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        PromptTextBox RepositoryName;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        PromptTextBox FullPath;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Button OpenPath;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        TextBlock PathDescriptiveText;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        CheckBox PushToGitHub;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Views.Controls.GitHubAccountInfo GitHubAccountInfo;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Button Create;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Button Cancel;
    }
}

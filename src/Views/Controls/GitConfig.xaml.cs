using System.Windows.Controls;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// The name and email address git writes into commits, edited on the options view model it
    /// sits on (GitName, GitEmail; saved with the options).
    /// </summary>
    public partial class GitConfig : UserControl
    {
        public GitConfig()
        {
            InitializeComponent();
        }
    }
}

namespace GitHub.Views
{
    /// <summary>
    /// The prompt for the password of an HTTPS remote; the shell sets its DataContext to the
    /// password dialog.
    /// </summary>
    public partial class PasswordView
    {
        public PasswordView()
        {
            InitializeComponent();
        }
    }
}

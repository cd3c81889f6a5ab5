namespace GitHub.Views
{
    /// <summary>
    /// The prompt for a sign-in's two-factor code; the shell sets its DataContext to the two-factor
    /// dialog.
    /// </summary>
    public partial class TwoFactorView
    {
        public TwoFactorView()
        {
            InitializeComponent();
        }
    }
}

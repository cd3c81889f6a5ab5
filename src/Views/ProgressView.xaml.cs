namespace GitHub.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView
    {
        /// <summary>
        /// Holds no logic beyond loading its markup.
        /// </summary>
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}

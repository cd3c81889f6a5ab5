using System.Windows.Controls;
using ReactiveUI;

namespace GitHub.Views
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView : UserControl
    {
        /// <summary>
        /// A plain dialog host with no behaviour beyond loading its XAML.
        /// </summary>
        public DialogView()
        {
            InitializeComponent();
        }
    }
}

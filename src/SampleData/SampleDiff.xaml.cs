using System.Windows;
using System.Windows.Controls;

namespace GitHub.SampleData
{
    /// <summary>
    /// Interaction logic for SampleDiff.xaml
    /// </summary>
    public partial class SampleDiff : UserControl
    {
        /// <summary>
        /// Design-time sample control that holds only an empty Grid.
        /// </summary>
        public SampleDiff()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a toggle button whose checked state mirrors the popup view model's
 * IsPopupVisible flag. The view model is taken from DataContext whenever that changes and is
 * stored in a dependency property. The two-way binding is created on activation and disposed on
 * deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class PublishToHostButton : UserControl, IViewFor<IPublishToHostPopupViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(IPublishToHostPopupViewModel),
            typeof(PublishToHostButton),
            new PropertyMetadata(null));

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase",
            Justification = "This is for UI")]
        public PublishToHostButton()
        {
            InitializeComponent();
            // The cast throws for a DataContext of any other type, while a null DataContext clears
            // the view model.
            DataContextChanged += (s, e) => ViewModel = (IPublishToHostPopupViewModel)e.NewValue;
            this.WhenActivated(d =>
            {
                d(this.Bind(ViewModel, vm => vm.IsPopupVisible, v => v.publishToHostButton.IsChecked));
            });
        }

        public IPublishToHostPopupViewModel ViewModel
        {
            get { return (IPublishToHostPopupViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// The untyped view-model property forwards to the typed one, so setting it goes through
        /// the same cast.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (IPublishToHostPopupViewModel)value; }
        }
    }
}

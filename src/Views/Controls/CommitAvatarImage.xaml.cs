/*
 * Shows a commit's avatar. The control adopts its data context as its commit view model. While the
 * control is active, the model's Avatar flows one way into the inner image's Source.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for CommitAvatarImage.xaml
    /// </summary>
    public partial class CommitAvatarImage : UserControl, IViewFor<ICommitViewModel>
    {
        public CommitAvatarImage()
        {
            InitializeComponent();
            // Any data context that is not a commit view model, including null, sets ViewModel to
            // null.
            this.DataContextChanged += (s, e) => { ViewModel = e.NewValue as ICommitViewModel; };
            // Handing the binding to d ties it to activation, so it is disposed when the control
            // deactivates.
            this.WhenActivated(d => { d(this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.image.Source)); });
        }

        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel", typeof(ICommitViewModel), typeof(CommitAvatarImage), new PropertyMetadata(null));

        public ICommitViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ICommitViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ICommitViewModel; }
        }
    }
}

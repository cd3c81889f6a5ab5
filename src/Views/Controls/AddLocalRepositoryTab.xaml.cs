/*
 * Wires the add-local-repository tab's controls to an IAddLocalRepositoryViewModel through
 * ReactiveUI. The view model is taken from DataContext into a dependency property. The bindings
 * made while the view is active are released when it is deactivated.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class AddLocalRepositoryTab : UserControl, IViewFor<IAddLocalRepositoryViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(IAddLocalRepositoryViewModel), typeof(AddLocalRepositoryTab), new PropertyMetadata(null));

        public AddLocalRepositoryTab()
        {
            InitializeComponent();
            // Any DataContext that does not implement the interface sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IAddLocalRepositoryViewModel;

            // Emits true on every change of the path text, and is given below to the
            // AddRepositoryUserError handler.
            var clearErrorWhenChanged = this.WhenAny(x => x.localPathText.Text, x => x.Value).Select(x => true);
            
            this.WhenActivated(d =>
            {
                // The binding is two-way, so edits in the box reach FullPath and changes to
                // FullPath show in the box.
                d(this.Bind(ViewModel, vm => vm.FullPath, v => v.localPathText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.FullPathValidator, v => v.pathValidationMessage.ReactiveValidator));
                d(this.OneWayBind(ViewModel, vm => vm.IsGitRepositoryValidator, v => v.notGitRepositoryMessage.ReactiveValidator));

                d(this.BindCommand(ViewModel, vm => vm.BrowsePath, v => v.browsePathButton));
                d(this.BindCommand(ViewModel, vm => vm.Add, v => v.addRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.SwitchToCreateTab, v => v.switchTab));

                d(userErrorMessages.RegisterHandler<AddRepositoryUserError>(clearErrorWhenChanged));
            });
        }

        public IAddLocalRepositoryViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IAddLocalRepositoryViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Objects of any other type are stored as null.
            set { ViewModel = value as IAddLocalRepositoryViewModel; }
        }
    }
}

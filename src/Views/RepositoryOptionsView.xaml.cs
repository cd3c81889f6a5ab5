/*
 * Hosts a settings dialog with four tabs, each given its own sub view model from
 * RepositoryOptionsViewModel, and update and cancel buttons bound to the OK and Close commands.
 * All bindings, plus an Escape key handler that also runs Close, are created on activation and
 * passed to the disposal callback. They are therefore torn down when the view deactivates and
 * built again when it reactivates.
 */
namespace GitHub.Views
{
    using System;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Input;
    using ReactiveUI;
    using GitHub.ViewModels;

    public partial class RepositoryOptionsView : IViewFor<RepositoryOptionsViewModel>
    {
        public RepositoryOptionsView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
                {
                    d(this.OneWayBind(ViewModel, vm => vm.GeneralSettingsViewModel, v => v.generalSettingsTab.ViewModel));
                    d(this.OneWayBind(ViewModel, vm => vm.IgnoreSettingsViewModel, v => v.ignoredFilesTab.ViewModel));
                    d(this.OneWayBind(ViewModel, vm => vm.AttributesFileViewModel, v => v.attributesFileTab.ViewModel));
                    d(this.OneWayBind(ViewModel, vm => vm.GitLfsSettingsViewModel, v => v.mediaTab.ViewModel));
                    d(this.BindCommand(ViewModel, vm => vm.OkCommand, v => v.updateButton));
                    d(this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.cancel));
                    // Shows the progress bar while IsSaveInProgress is true, with the binding
                    // converting the bool into a Visibility.
                    d(this.OneWayBind(ViewModel, vm => vm.IsSaveInProgress, v => v.progressBar.Visibility));
                    d(this.Events().KeyDown.Where(x => x.Key == Key.Escape).Subscribe(_ => ViewModel.CloseCommand.Execute(null)));
                });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(RepositoryOptionsViewModel),
            typeof(RepositoryOptionsView), new PropertyMetadata(null));

        public RepositoryOptionsViewModel ViewModel
        {
            get { return (RepositoryOptionsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Uses as rather than a cast, so a value of any other type sets ViewModel to null
            // instead of throwing.
            set { ViewModel = value as RepositoryOptionsViewModel; }
        }

    }
}

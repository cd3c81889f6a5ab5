/*
 * A WPF user control for the create-new-repository view that connects an
 * ICreateNewRepositoryViewModel to its inputs through ReactiveUI. The view model lives in a
 * dependency property and follows the DataContext. On activation the control loads gitignore
 * templates, binds the name, path, validators, template list and commands, and disables inputs
 * while a create is running. Every binding is collected by the activation callback so it is
 * released when the control deactivates.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Linq;
using GitHub.ViewModels;
using GitHub.Validation;
using GitHub.Extensions;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for CreateRepositoryTab.xaml
    /// </summary>
    public partial class CreateRepositoryTab : UserControl, IViewFor<ICreateNewRepositoryViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so that WhenAny and the bindings below are notified when it
        /// changes; it starts as null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ICreateNewRepositoryViewModel), typeof(CreateRepositoryTab), 
            new PropertyMetadata(null));

        public ICreateNewRepositoryViewModel ViewModel
        {
            get { return (ICreateNewRepositoryViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // If a value of another type is assigned, the as cast leaves ViewModel null.
            set { ViewModel = value as ICreateNewRepositoryViewModel; }
        }

        public CreateRepositoryTab()
        {
            this.InitializeComponent();

            // Keeps ViewModel in step with DataContext; a context of any other type clears it to
            // null.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as ICreateNewRepositoryViewModel;

            // Emits true each time FullPath becomes non-null; the error handler below uses it as
            // the signal to clear a shown error.
            var clearErrorWhenChanged = this.WhenAny(x => x.ViewModel.FullPath, x => x.Value)
                .WhereNotNull()
                .Select(x => true);
                
            this.WhenActivated(d =>
            {
                // Runs LoadTemplates on whichever view model the ViewModel property currently
                // holds.
                d(this.InvokeCommand(this.WhenAny(x => x.ViewModel, x => x.Value), x => x.ViewModel.GitIgnoreTemplates.LoadTemplates));

                //Disable changing the path textbox when we are creating a new repository from a dropped local directory
                d(this.OneWayBind(ViewModel, vm => vm.IsCreatingFromDroppedDirectory,
                    v => v.localPathText.IsReadOnly));
                // The converter inverts the flag, so the browse button ignores clicks while the
                // path box is read-only.
                d(this.OneWayBind(ViewModel, vm => vm.IsCreatingFromDroppedDirectory,
                    v => v.browsePathButton.IsHitTestVisible, x => !x));

                d(this.Bind(ViewModel, vm => vm.RepositoryName, v => v.nameText.Text));
                d(this.Bind(ViewModel, vm => vm.RepositoryNameValidator, v => v.nameValidationMessage.ReactiveValidator));
                d(this.Bind(ViewModel, vm => vm.BaseRepositoryPath, v => v.localPathText.ParentFolderPath));
                d(this.OneWayBind(ViewModel, vm => vm.ChildRepositoryPath, v => v.localPathText.ChildFolderName));
                d(this.Bind(ViewModel, vm => vm.RepositoryNameChangeValidator, v => v.nameChangeValidationMessage.ReactiveValidator));
                d(this.Bind(ViewModel, vm => vm.BaseRepositoryPathValidator, v => v.pathValidationMessage.ReactiveValidator));
                d(this.OneWayBind(ViewModel, vm => vm.GitIgnoreTemplates.Items, v => v.ignoreTemplateList.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.GitIgnoreTemplates.SelectedItem, v => v.ignoreTemplateList.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.CreateNewRepository, v => v.createRepositoryButton));
                d(this.OneWayBind(ViewModel, vm => vm.IsCreateInProgress, v => v.createRepositoryButton.ShowSpinner));
                d(this.BindCommand(ViewModel, vm => vm.BrowseRepositoryPath, v => v.browsePathButton));

                // This binding and the three after it invert IsCreateInProgress, so these inputs
                // are disabled while a create is running.
                d(this.OneWayBind(ViewModel, vm => vm.IsCreateInProgress,
                    v => v.nameText.IsEnabled, x => !x));

                d(this.OneWayBind(ViewModel, vm => vm.IsCreateInProgress,
                    v => v.localPathText.IsEnabled, x => !x));

                d(this.OneWayBind(ViewModel, vm => vm.IsCreateInProgress,
                    v => v.ignoreTemplateList.IsEnabled, x => !x));

                d(this.OneWayBind(ViewModel, vm => vm.IsCreateInProgress,
                    v => v.browsePathButton.IsEnabled, x => !x));

                // Shows CreateRepositoryUserError messages and clears them when
                // clearErrorWhenChanged fires.
                d(userErrorMessages.RegisterHandler<CreateRepositoryUserError>(clearErrorWhenChanged));


            });
        }
    }
}

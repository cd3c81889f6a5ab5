/*
 * Shows a repository's settings through a GeneralSettingsViewModel: a loading panel while the
 * model is loading, and otherwise a settings panel with an editable origin URI, its validation
 * message and a help button. All bindings are made inside WhenActivated, and each is passed to the
 * disposal callback, so they are dropped when the control is deactivated.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for RepositorySettingsTab.xaml
    /// </summary>
    public partial class RepositorySettingsTab : UserControl, IViewFor<GeneralSettingsViewModel>
    {
        /// <summary>
        /// Stored as a dependency property defaulting to null, so the view model can be assigned
        /// from XAML or data binding.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", 
            typeof(GeneralSettingsViewModel), 
            typeof(RepositorySettingsTab), 
            new PropertyMetadata(null));
        
        public RepositorySettingsTab()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, x => x.IsLoading, x => x.loadingPanel.Visibility));
                // This is the inverse of the loading-panel binding, so exactly one of the two
                // panels is visible at a time.
                d(this.OneWayBind(ViewModel, x => x.IsLoading, x => x.settingsPanel.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));

                d(this.Bind(ViewModel, x => x.OriginUri, x => x.uriTextBox.Text));
                d(this.Bind(ViewModel, x => x.OriginUriValidator, x => x.uriValidationMessage.ReactiveValidator));
                // When the repository is hosted, the URI can be read but not edited.
                d(this.OneWayBind(ViewModel, x => x.IsHosted, x => x.uriTextBox.IsReadOnly));

                d(this.BindCommand(ViewModel, x => x.ViewHelp, x => x.getHelp));
            });
        }

        public GeneralSettingsViewModel ViewModel
        {
            get { return (GeneralSettingsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Because of the `as` cast, an object of any other type sets the view model to null
            // instead of throwing.
            set { ViewModel = value as GeneralSettingsViewModel; }
        }
    }
}

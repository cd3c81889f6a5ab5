/*
 * A WPF control that lists licenses and shows the text, name and project links of the selected
 * one, all driven by an ILicenseViewModel. The view model is taken from the DataContext. On
 * activation, ReactiveUI bindings tie the list, selection, labels, button visibility and commands
 * to it, and each binding is handed to the activation disposer so it is released on deactivation.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class LicenseBrowser : UserControl, IViewFor<ILicenseViewModel>
    {
        public LicenseBrowser()
        {
            InitializeComponent();

            // Any new DataContext becomes the view model; an object of another type yields null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ILicenseViewModel;

            this.WhenActivated(d =>
            {
                // Each change of selection scrolls the license text back to the top.
                d(this.WhenAny(x => x.ViewModel.SelectedLicense, x => x.Value)
                    .Subscribe(x => licenseScrollViewer.ScrollToTop()));

                d(this.OneWayBind(ViewModel, vm => vm.Licenses, v => v.licensesList.ItemsSource));
                // Two-way, so clicking a row updates the view model's selection.
                d(this.Bind(ViewModel, vm => vm.SelectedLicense, v => v.licensesList.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedLicense.Name, v => v.projectName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedLicense.ShowOpenGitHubButton, v => v.projectGitHubLinkButton.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedLicense.ShowOpenWebsiteButton, v => v.projectWebsiteLinkButton.Visibility));
                d(this.WhenAny(x => x.ViewModel.SelectedLicense.ProjectUrlTitle, x => x.Value)
                      .BindTo(this, v => v.projectWebsiteLinkButton.Content));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedLicense.License, v => v.licenseText.Text));

                // WhenAny follows the whole path, so commands are rebound whenever SelectedLicense
                // is replaced.
                d(this.WhenAny(x => x.ViewModel.SelectedLicense.OpenProjectGitHubPageCommand, x => x.Value)
                    .BindTo(this, x => x.projectGitHubLinkButton.Command));
                d(this.WhenAny(x => x.ViewModel.SelectedLicense.OpenProjectWebsiteCommand, x => x.Value)
                    .BindTo(this, x => x.projectWebsiteLinkButton.Command));

                // The bool is converted to Visibility by the binding, showing the grid only while
                // a license is selected.
                d(this.WhenAny(x => x.ViewModel.SelectedLicense, x => x.Value != null)
                    .BindTo(this, x => x.licenseGrid.Visibility));
            });
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ILicenseViewModel), typeof(LicenseBrowser), new PropertyMetadata(null));

        public ILicenseViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as LicenseViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic access used by ReactiveUI; values that are not ILicenseViewModel become
        /// null.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ILicenseViewModel; }
        }
    }
}

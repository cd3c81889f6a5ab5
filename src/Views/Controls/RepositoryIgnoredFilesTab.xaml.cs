/*
 * Shows an IgnoredFilesViewModel in a WPF user control. While IsLoading is true a loading panel
 * replaces the ignored-files grid, and HasGitIgnore switches between the .gitignore text box and a
 * panel shown when no ignore file exists. Two buttons run view-model commands, and all bindings
 * live only while the control is active.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class RepositoryIgnoredFilesTab : UserControl, IViewFor<IgnoredFilesViewModel>
    {
        /// <summary>
        /// Dependency property backing ViewModel so it can be set from XAML or data binding; it
        /// starts as null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(IgnoredFilesViewModel), typeof(RepositoryIgnoredFilesTab), new PropertyMetadata(null));

        public RepositoryIgnoredFilesTab()
        {
            InitializeComponent();
            // Each binding is handed to d so ReactiveUI disposes it when the control deactivates
            // and recreates it on the next activation.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.loadingPanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.ignoredFilesGrid.Visibility, BooleanToVisibilityHint.Inverse));
                // Two-way binding, so edits typed in the text box are written back to GitIgnore.
                d(this.Bind(ViewModel, vm => vm.GitIgnore, v => v.gitIgnoreTextBox.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.ignoredFilesGrid.Visibility, BooleanToVisibilityHint.Inverse));
                d(this.OneWayBind(ViewModel, vm => vm.HasGitIgnore, v => v.gitIgnoreTextBox.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.HasGitIgnore, v => v.noIgnoreFilePanel.Visibility, BooleanToVisibilityHint.Inverse));
                d(this.BindCommand(ViewModel, vm => vm.AddDefaultGitIgnore, v => v.addGitIgnoreFileButton));
                d(this.BindCommand(ViewModel, vm => vm.ViewExamples, v => v.viewExamples));
            });
        }

        public IgnoredFilesViewModel ViewModel
        {
            get { return (IgnoredFilesViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type turns into null through the as cast instead of throwing.
            set { ViewModel = value as IgnoredFilesViewModel; }
        }
    }
}

/*
 * Shows a GitLfsSettingsViewModel in a WPF user control: a loading panel replaces the
 * media-attributes grid while IsLoading is true, the attributes list and the new-pattern text box
 * are bound, and two buttons run view-model commands. The view model can also ask the view to
 * scroll the attributes list to its end through the ScrollAttributesListToBottom observable. All
 * bindings and that subscription live only while the control is active.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.UI;
using GitHub.ViewModels;

namespace GitHub.Views.Controls
{
    public partial class RepositoryLfsTab : UserControl, IViewFor<GitLfsSettingsViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(GitLfsSettingsViewModel), typeof(RepositoryLfsTab), new PropertyMetadata(null));

        public RepositoryLfsTab()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.loadingPanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.mediaAttributesGrid.Visibility, BooleanToVisibilityHint.Inverse));
                d(this.Bind(ViewModel, vm => vm.NewAttributeFilePattern, v => v.newPatternText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.LfsAttributes, v => v.attributesList.ItemsSource));
                d(this.BindCommand(ViewModel, vm => vm.AddAttribute, v => v.addAttributeButton));
                d(this.BindCommand(ViewModel, vm => vm.ReadMore, v => v.readMore));

                // WhenAnyObservable follows the ScrollAttributesListToBottom of whichever view
                // model is current, so replacing ViewModel moves the subscription. ObserveOn runs
                // the scroll on the UI thread, which the list control requires.
                d(this.WhenAnyObservable(x => x.ViewModel.ScrollAttributesListToBottom)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(_ => ScrollListToBottom())
                    .Subscribe());
            });
        }

        void ScrollListToBottom()
        {
            // An empty list has no last item, and Count - 1 would be -1.
            if (attributesList.Items.Count == 0)
            {
                return;
            }

            // For example, with 3 items the item at index 2 is scrolled into view.
            var lastItem = attributesList.Items[attributesList.Items.Count - 1];
            attributesList.ScrollIntoView(lastItem);
        }

        public GitLfsSettingsViewModel ViewModel
        {
            get { return (GitLfsSettingsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type turns into null through the as cast instead of throwing.
            set { ViewModel = value as GitLfsSettingsViewModel; }
        }
    }
}

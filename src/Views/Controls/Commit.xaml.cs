/*
 * Shows the details of a selected commit. While the view is activated, it binds the view model's
 * loading state, file list, external link, revert button, avatar, author, SHA link and expand-all
 * toggle to named elements, and registers each binding so it is disposed on deactivation. The view
 * model follows the DataContext. When a non-null commit is selected, the file list scrolls back to
 * the top, using a ScrollViewer taken from the list's template and cached once found. Any
 * selection in the file list is cleared as soon as it is made.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class Commit : IViewFor<ISelectedCommitViewModel>
    {
        /// <summary>
        /// Dependency property behind ViewModel, so both the DataContext handler and the ReactiveUI
        /// bindings read and write the same value.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                nameof(ViewModel),
                typeof(ISelectedCommitViewModel),
                typeof(Commit),
                new PropertyMetadata());

        /// <summary>
        /// ScrollViewer found in the Files template, kept after the first successful lookup; null
        /// until then.
        /// </summary>
        ScrollViewer cached;

        public Commit()
        {
            InitializeComponent();
            // A DataContext of any other type sets ViewModel to null rather than throwing.
            this.DataContextChanged += (sender, e) => ViewModel = DataContext as ISelectedCommitViewModel;

            this.WhenActivated(d =>
            {
                // Null values are filtered out, so clearing the selection does not scroll; only
                // selecting a commit moves the list back to its first file.
                d(this.WhenAny(x => x.ViewModel.SelectedCommit, v => v.Value)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        var sv = GetScrollViewer();
                        // The template may have no element named "ScrollViewer", in which case
                        // scrolling is skipped.
                        if (sv == null)
                            return;

                        sv.ScrollToVerticalOffset(0);
                    }));

                d(this.OneWayBind(ViewModel, vm => vm.IsLoadingFiles,
                    v => v.loadingFilesIndicator.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.Files,
                    v => v.Files.ItemsSource));

                d(this.BindCommand(ViewModel, vm => vm.ViewOnGitHub, v => v.externalLink));
                // The final lambda supplies "GitHub" as the fallback text for the link.
                d(this.OneWayBind(ViewModel, vm => vm.HostLabel, v => v.externalLink.Content, () => "GitHub"));
                d(this.OneWayBind(ViewModel, vm => vm.ViewOnHostLabel, v => v.externalLink.ToolTip));
                d(this.OneWayBind(ViewModel, vm => vm.CanViewOnGitHub, v => v.externalLink.Visibility));

                d(this.BindCommand(ViewModel, vm => vm.Revert, v => v.revertButton));
                d(this.OneWayBind(ViewModel, vm => vm.RevertButtonText, v => v.revertButton.Content, () => "Revert"));
                // Inverse hint: the revert button is visible only when IsDetachedHead is false.
                d(this.OneWayBind(ViewModel, vm => vm.IsDetachedHead, v => v.revertButton.Visibility,
                    BooleanToVisibilityHint.Inverse));

                d(this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.avatar.Source));
                // On deactivation this clears the image, so a stale avatar is not left showing.
                d(System.Reactive.Disposables.Disposable.Create(() => avatar.Source = null));
                d(this.OneWayBind(ViewModel, vm => vm.Author, v => v.author.Text));
                d(this.BindCommand(ViewModel, vm => vm.CopySha, v => v.shaLink));
                d(this.OneWayBind(ViewModel, vm => vm.ShortSha, v => v.shaLink.Content));

                // Two-way binding, so checking the box writes back to ExpandAll.
                d(this.Bind(ViewModel, vm => vm.ExpandAll, v => v.ExpandAll.IsChecked));
            });

            Files.SelectionChanged += (o, e) =>
            {
                // Resetting the index each time means no row in the file list stays selected.
                Files.SelectedIndex = -1;
            };
        }

        ScrollViewer GetScrollViewer()
        {
            if (cached != null)
                return cached;

            // The template is applied first so FindName can locate its parts; a null result is
            // stored, so the lookup is retried on the next call.
            Files.ApplyTemplate();
            return cached = Files.Template.FindName("ScrollViewer", Files) as ScrollViewer;
        }

        public ISelectedCommitViewModel ViewModel
        {
            get { return (ISelectedCommitViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type sets ViewModel to null.
            set { ViewModel = value as ISelectedCommitViewModel; }
        }
    }
}

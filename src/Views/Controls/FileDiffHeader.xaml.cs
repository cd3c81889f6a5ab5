/*
 * Shows a diff header bound to an IFileViewModel taken from the control's DataContext. It chooses
 * which of two path elements is visible from the file's change type. For a rename,
 * relativePathWindows is collapsed and filePathName is shown; any other change type shows the
 * reverse.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using GitHub.UI;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// A header for a diff, displaying the filename and change status
    /// </summary>
    public partial class FileDiffHeader : UserControl, IViewFor<IFileViewModel>
    {
        public FileDiffHeader()
        {
            InitializeComponent();

            // The view model follows the data context; a value that is not an IFileViewModel
            // clears it to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IFileViewModel;

            this.WhenActivated(d =>
            {
                // This binding and the next are exact inverses for the same ChangeType, so exactly
                // one path element is visible at a time.
                d(this.OneWayBind(ViewModel, vm => vm.ChangeType, v => v.relativePathWindows.Visibility,
                    ct => ct == "renamed" ? Visibility.Collapsed : Visibility.Visible));

                d(this.OneWayBind(ViewModel, vm => vm.ChangeType, v => v.filePathName.Visibility,
                    ct => ct == "renamed" ? Visibility.Visible : Visibility.Collapsed));
            });
        }

        /// <summary>
        /// No metadata is given, so the property defaults to null until a data context or caller
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(IFileViewModel),
                typeof(FileDiffHeader));

        public IFileViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IFileViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IFileViewModel; }
        }
    }
}

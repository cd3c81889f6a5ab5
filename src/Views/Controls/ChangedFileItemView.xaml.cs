/*
 * A WPF control that shows one uncommitted file: its path, an include-in-commit checkbox and a
 * change-type icon. The view model is taken from DataContext and held in a dependency property.
 * Bindings are created only while the control is activated and are disposed through the activation
 * callback.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class ChangedFileItemView : UserControl, IViewFor<IUncommittedFileViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty
            .Register(nameof(ViewModel), typeof(IUncommittedFileViewModel), typeof(ChangedFileItemView));

        public ChangedFileItemView()
        {
            InitializeComponent();

            // A new DataContext that is not an IUncommittedFileViewModel sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IUncommittedFileViewModel;

            this.WhenActivated(d =>
            {
                // A change to either path rebuilds the displayed text, so a rename shows both
                // names.
                d(this.WhenAny(x => x.ViewModel.OldRelativePath, x => x.ViewModel.RelativePathWindows, (oldPath, newPath) => BuildRelativePath(oldPath.Value, newPath.Value))
                    .BindTo(this, x => x.filePathName.Path));

                // This is a two-way binding, so ticking the checkbox writes IncludeInCommit back.
                d(this.Bind(ViewModel, vm => vm.IncludeInCommit, v => v.includeInCommit.IsChecked));

                d(this.OneWayBind(
                    ViewModel,
                    vm => vm.ChangeType,
                    v => v.changeType.Icon,
                    ChangeTypeToOcticonConverter.ChangeTypeToIcon));
            });
        }

        static string BuildRelativePath(string oldPath, string newPath)
        {
            // A null or whitespace old path returns the new path unchanged; otherwise the old path
            // goes through NormalizePath and is joined with an arrow, as in "old → new".
            return string.IsNullOrWhiteSpace(oldPath) ?
                newPath :
                String.Format(CultureInfo.InvariantCulture, "{0} → {1}", oldPath.NormalizePath(), newPath);
        }

        public IUncommittedFileViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IUncommittedFileViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type is stored as null.
            set { ViewModel = value as IUncommittedFileViewModel; }
        }
    }
}

/*
 * Shows a header, a loading indicator and a diff for an uncommitted-file view model. For each
 * non-null view model it runs LoadDiff and binds the result to diffHost. diffHost is cleared
 * whenever the view model, or its DiffViewModel, becomes null.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class UncommittedChangeView : UserControl, IViewFor<IUncommittedFileViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IUncommittedFileViewModel), typeof(UncommittedChangeView), new PropertyMetadata(null));

        public UncommittedChangeView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The header reads from the whole view model as its DataContext.
                d(this.WhenAny(x => x.ViewModel, x => x.Value).BindTo(this, x => x.diffHeader.DataContext));

                // The false argument is the value used when IsLoading can't be read, such as when
                // there is no view model.
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.diffProgress.Visibility, () => false));

                var viewModelChanged = this.WhenAny(v => v.ViewModel, x => x.Value);
                // Switch drops the result of an earlier load once a newer view model starts its
                // own load, so a slow earlier diff cannot overwrite a newer one.
                d(viewModelChanged.WhereNotNull()
                   .Select(x => x.LoadDiff.ExecuteAsync())
                   .Switch()
                   .BindTo(this, x => x.diffHost.ViewModel));

                // Both null cases are merged into one unit stream that empties diffHost.
                d(this.WhenAny(v => v.ViewModel.DiffViewModel, x => x.Value)
                    .Where(x => x == null)
                    .SelectUnit()
                    .Merge(viewModelChanged.Where(x => x == null).SelectUnit())
                    .Subscribe(_ => diffHost.ViewModel = null));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IUncommittedFileViewModel; }
        }

        public IUncommittedFileViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IUncommittedFileViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}

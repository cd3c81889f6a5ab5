/*
 * Shows the diff for one committed file in WPF, driven by an ICommittedFileViewModel held in a
 * dependency property. DataContext changes feed that property. While the view is active, bindings
 * give the header the view model as its DataContext, show the progress indicator from IsLoading,
 * and hand a non-null DiffViewModel to the diff host. Registering each binding with d ends it when
 * the view deactivates.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class CommittedChangeView : IViewFor<ICommittedFileViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ICommittedFileViewModel), typeof(CommittedChangeView), new PropertyMetadata(null));

        public CommittedChangeView()
        {
            InitializeComponent();
            // A DataContext that is not an ICommittedFileViewModel sets ViewModel to null.
            DataContextChanged += (sender, args) => ViewModel = args.NewValue as ICommittedFileViewModel;
            this.WhenActivated(d =>
            {
                d(this.WhenAny(x => x.ViewModel, x => x.Value).BindTo(this, x => x.diffHeader.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.diffProgress.Visibility, () => false));
                d(this.WhenAny(x => x.ViewModel.DiffViewModel, x => x.Value).WhereNotNull().BindTo(this, v => v.diffHost.ViewModel));
                // Each new non-null view model is expanded and loads its diff straight away.
                d(this.WhenAny(x => x.ViewModel, x => x.Value).WhereNotNull().Subscribe(x => {
                    x.IsExpanded = true;
                    x.LoadDiff.Execute(null);
                }));
            });
        }

        public ICommittedFileViewModel ViewModel
        {
            get { return (ICommittedFileViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Any value of another type clears ViewModel to null.
            set { ViewModel = value as ICommittedFileViewModel; }
        }
    }
}

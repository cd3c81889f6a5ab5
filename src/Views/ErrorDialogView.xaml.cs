/*
 * Code-behind for a generic error dialog view. It takes its view model from DataContext, and while
 * active it requests focus whenever the view model's IsShowing turns true.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using GitHub.Extensions;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Views
{
    public partial class ErrorDialogView : IViewFor<IErrorDialogViewModel>
    {
        public ErrorDialogView()
        {
            InitializeComponent();
            // A DataContext that is not an IErrorDialogViewModel leaves ViewModel null because of
            // the as cast.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IErrorDialogViewModel;

            this.WhenActivated(d =>
            {
                // Only transitions to true pass, so each new showing asks for focus, and the
                // subscription ends on deactivation through d.
                d(this.WhenAny(x => x.ViewModel.IsShowing, x => x.Value)
                    .Where(x => x)
                    .SelectMany(_ => this.TryFocus())
                    .Subscribe());
            });
        }

        public IErrorDialogViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IErrorDialogViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }
        /// <summary>
        /// ViewModel is stored in a dependency property so WPF bindings and ReactiveUI observe its
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IErrorDialogViewModel), typeof(ErrorDialogView), new PropertyMetadata(null));

        object IViewFor.ViewModel { get { return ViewModel;  } set { ViewModel = value as IErrorDialogViewModel; } }
    }
}

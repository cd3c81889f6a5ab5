/*
 * Connects the graph control to its view model: once the control is activated, every script
 * command on the current view model's Callback stream is passed to the browser's RunJsAsync.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels.ComparisonGraph;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// The comparison graph, drawn by a script in the embedded browser: every script command that the view model
    /// sends (Callback) runs in the browser.
    /// </summary>
    public partial class ComparisonGraph : UserControl, IViewFor<ComparisonGraphViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ComparisonGraphViewModel), typeof(ComparisonGraph), new PropertyMetadata(null));

        public ComparisonGraph()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Switch keeps a single subscription to the newest non-null view model's Callback,
                // so setting another ViewModel drops the previous stream; handing the subscription
                // to d ends it when the control deactivates.
                d(this.WhenAny(x => x.ViewModel, x => x.Value)
                    .WhereNotNull()
                    .Select(x => x.Callback)
                    .Switch()
                    .Subscribe(browser.RunJsAsync));
            });
        }

        public ComparisonGraphViewModel ViewModel
        {
            get { return (ComparisonGraphViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ComparisonGraphViewModel; }
        }
    }
}

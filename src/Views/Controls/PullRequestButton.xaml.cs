/*
 * Shows a pull request button whose label, tooltip and visibility follow the bound view model. The
 * view model arrives through the DataContext or the ViewModel property. On activation, the current
 * pull request drives the label and tooltip, and each subscription is disposed on deactivation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class PullRequestButton : UserControl, IViewFor<IPullRequestViewModel>
    {
        /// <summary>
        /// Defaults to null until a view model is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(IPullRequestViewModel), typeof(PullRequestButton), new PropertyMetadata(null));

        public PullRequestButton()
        {
            InitializeComponent();
            // Copies each new DataContext into ViewModel, so the bindings track whatever the
            // parent sets.
            DataContextChanged += OnDataContextChanged;

            // The underlined R in both tooltips marks the access key registered below.
            var createPullRequestTextBlock = new TextBlock();
            createPullRequestTextBlock.Inlines.Add("Create Pull ");
            createPullRequestTextBlock.Inlines.Add(new Underline(new Run("R")));
            createPullRequestTextBlock.Inlines.Add("equest");

            var viewPullRequestTextBlock = new TextBlock();
            viewPullRequestTextBlock.Inlines.Add("View Pull ");
            viewPullRequestTextBlock.Inlines.Add(new Underline(new Run("R")));
            viewPullRequestTextBlock.Inlines.Add("equest");

            this.WhenActivated(d =>
            {
                d(button.RegisterAccessKey("r"));

                var model = this.WhenAny(x => x.ViewModel.NewPullRequest.PullRequest, pullRequest => pullRequest.Value);

                // Any value that is not a PullRequestModel, including null, gets the create
                // tooltip.
                d(model
                    .Select(x => x is PullRequestModel ? viewPullRequestTextBlock : createPullRequestTextBlock)
                    .BindTo(this, v => v.ToolTip));

                // An Id of 42 gives the label "#42", and a null pull request gives "Pull request".
                d(model
                    .Select(x => ReferenceEquals(x, null) ? "Pull request" : String.Format(CultureInfo.InvariantCulture, "#{0}", x.Id))
                    .BindTo(this, v => v.label.Text));

                d(this.OneWayBind(ViewModel, vm => vm.ShowPullRequestIcon, v => v.Visibility));
            });
        }

        public IPullRequestViewModel ViewModel
        {
            get { return (IPullRequestViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // An object of any other type sets ViewModel to null.
            set { ViewModel = value as IPullRequestViewModel; }
        }

        void OnDataContextChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            ViewModel = e.NewValue as IPullRequestViewModel;
        }
    }
}

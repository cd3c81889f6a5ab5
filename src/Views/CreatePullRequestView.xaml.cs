/*
 * Shows the form for creating a pull request and binds it to an INewPullRequestViewModel. The
 * constructor gives one auto-complete advisor to both text boxes. On activation it binds title and
 * description both ways and shows branch names, merge status and the visible panel one way. It
 * also wires the create, cancel and open-in-browser commands and a Ctrl+Enter shortcut. Merge
 * states map to brushes through two helpers, and GetBaseButtonCenter measures where the base
 * branch name sits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reactive.Linq;
using Caliburn.Micro;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using Octokit;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views
{
	public partial class CreatePullRequestView : UserControl, IViewFor<INewPullRequestViewModel>
	{
		/// <summary>
		/// Backing store for ViewModel, defaulting to null until a view model is assigned.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
			"ViewModel",
			typeof(INewPullRequestViewModel),
			typeof(CreatePullRequestView),
			new PropertyMetadata(null));

		/// <summary>
		/// One converter is reused for every HappinessInlines update: no tooltips, and 2-pixel left
		/// and right margins around emoji images.
		/// </summary>
		readonly TextToInlinesConverter textToInlinesConverter = new TextToInlinesConverter { UseTooltips = false, EmojiImageMargin = new Thickness(2, 0, 2, 0) };

		public CreatePullRequestView()
		{
			InitializeComponent();
			// The advisor comes from the Caliburn.Micro IoC container, so the container must be
			// set up before this control is built.
			var autoCompleteAdvisor = IoC.Get<IAutoCompleteAdvisor>();
			descriptionTextBox.Advisor = autoCompleteAdvisor;
			titleTextBox.Advisor = autoCompleteAdvisor;

			// Each registration passed to d is disposed when the view deactivates, so bindings and
			// the key handler don't outlive activation.
			this.WhenActivated(d =>
			{
				d(this.Bind(ViewModel, x => x.Title, x => x.titleTextBox.Text));
				d(this.Bind(ViewModel, vm => vm.Description, v => v.descriptionTextBox.Text));
				d(this.OneWayBind(ViewModel, vm => vm.HappinessInlines, v => v.happinessText.InlineCollection, TextToInlines));
				d(this.OneWayBind(ViewModel, vm => vm.StatusText, v => v.mergeStatusText.Text));
				// Only false passes, so closing the popup unchecks the toggle, but opening it
				// never checks the toggle from here.
				d(this.WhenAnyValue(x => x.ViewModel.Base.IsPopupVisible).Where(x => !x)
					.BindTo(this, v => v.baseBranchToggle.IsChecked));
				d(this.OneWayBind(ViewModel, x => x.Base.SelectedBranch.Name, v => v.baseBranchName.Text));
				d(this.OneWayBind(ViewModel, x => x.Base.SelectedBranch.Name, v => v.mergeStatusBranchName.Text));
				// The boolean is bound to Visibility, so the explanation appears only in the
				// CannotMerge state.
				d(this.WhenAny(x => x.ViewModel.MergeState, x => x.Value == MergeState.CannotMerge)
					.BindTo(this, x => x.notMergeableDescription.Visibility));
				d(this.OneWayBind(ViewModel, x => x.CompareBranchName, x => x.compareBranchName.Text));
				d(this.OneWayBind(ViewModel, x => x.CompareBranchName, x => x.compareBranchName.ToolTip));

				d(this.BindCommand(ViewModel, vm => vm.Create, v => v.sendButton));
				// While Create runs, the whole create panel is disabled and the send button below
				// shows its spinner.
				d(this.WhenAnyObservable(x => x.ViewModel.Create.IsExecuting)
					.Select(isExecuting => !isExecuting).BindTo(this, x => x.createPanel.IsEnabled));
				d(this.WhenAnyObservable(x => x.ViewModel.Create.IsExecuting).BindTo(this, v => v.sendButton.ShowSpinner));
				d(this.BindCommand(ViewModel, vm => vm.Cancel, v => v.cancelButton));
				d(this.OneWayBind(ViewModel, vm => vm.ShowWillSyncText, v => v.willSyncText.Visibility));
				d(this.OneWayBind(ViewModel, vm => vm.ShowPullRequestCreated, v => v.viewPanel.Visibility));
				d(this.OneWayBind(ViewModel, vm => vm.ShowCreatePullRequest, v => v.createPanel.Visibility));
				d(this.OneWayBind(ViewModel, vm => vm.ShowTutorialPullRequestCreated, v => v.tutorialPanel.Visibility));

				d(this.OneWayBind(ViewModel, vm => vm.MergeState, v => v.mergeStatusIcon.Foreground, GetMergeIconBrush));
				d(this.OneWayBind(ViewModel, vm => vm.MergeState, v => v.mergeStatusText.Foreground, GetMergeTitleForeground));

				d(this.BindCommand(ViewModel, vm => vm.OpenInBrowser, v => v.viewPullRequestButton));

				// Ctrl+Enter not already handled by a child control is marked handled so it goes
				// no further, then runs Create through InvokeCommand, which respects the command's
				// CanExecute.
				d(this.Events().KeyDown
					.Where(e => !e.Handled)
					.Where(e => e.Key == Key.Return && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
					.Do(e => e.Handled = true)
					.InvokeCommand(this, x => x.ViewModel.Create));
			});
		}

		IEnumerable<Inline> TextToInlines(IEnumerable<InlineModel> inlineModels)
		{
			// The converter returns object; this cast expects it to yield a sequence of Inline.
			return (IEnumerable<Inline>)textToInlinesConverter.Convert(inlineModels, typeof(Inline), null, CultureInfo.InvariantCulture);
		}

		SolidColorBrush GetMergeTitleForeground(MergeState state)
		{
			return state == MergeState.CannotMerge ? GitHubBrushes.GitHubErrorBrush : GitHubBrushes.GHTextBrush;
		}

		SolidColorBrush GetMergeIconBrush(MergeState state)
		{
			switch (state)
			{
				case MergeState.Processing: return (SolidColorBrush)FindResource("GitHubPullRequestProcessingBrush");
				case MergeState.CannotMerge: return GitHubBrushes.GitHubErrorBrush;
				case MergeState.CanMerge: return (SolidColorBrush)FindResource("GitHubPullRequestMergeableBrush");
				// Any state other than the three above throws instead of falling back to a colour.
				default: throw new ArgumentException("Unknown merge state: " + state);
			}
		}

		public INewPullRequestViewModel ViewModel
		{
			get { return (INewPullRequestViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		object IViewFor.ViewModel
		{
			get { return ViewModel; }
			// A value of another type becomes null through the as cast rather than throwing.
			set { ViewModel = value as INewPullRequestViewModel; }
		}

		/// <summary>
		/// Gives the distance from the control's right edge to the centre of the base branch name,
		/// e.g. width 400, name at x=100 with width 60: middle 130, result 270. The point is in
		/// this control's coordinates, not screen coordinates.
		/// </summary>
		public double GetBaseButtonCenter()
		{
			var rel = baseBranchName.TransformToAncestor(this);
			var pointToScreen = rel.Transform(new Point(0, 0));
			var middle = pointToScreen.X + baseBranchName.ActualWidth / 2;
			return ActualWidth - middle;
		}
	}
}

/*
 * Declares the contract for a view model that pushes a repository to GitHub. It offers an
 * asynchronous Push command, selectable accounts, and popup-visibility and privacy flags, with
 * change notification, logging and IDataErrorInfo validation.
 */
using System.Reactive;
using System.ComponentModel;

using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Primitives;
using GitHub.Extensions;
using GitHub.Models;

namespace GitHub.ViewModels {
	public interface IPushToGitHubViewModel : IReactiveNotifyPropertyChanged, IEnableLogger, IDataErrorInfo {
		ReactiveAsyncCommand Push { get; set; }
		SelectableCollectionView<IAccount> Accounts { get; set; }
		void SetUp(IRepositoryViewModel repositoryViewModel);
		bool IsPopupVisible { get; set; }
		bool KeepPrivate { get; set; }
		bool CanPushToGitHub { get; }
		string PushToGitHubLabel { get; }
	}
}

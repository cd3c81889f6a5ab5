/*
 * Popup that hosts the browse, create and add-local sub view models, and tracks its visibility and
 * which tab is selected.
 */
using System.Reactive;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IAddOrCreatePopupViewModel : IReactiveNotifyPropertyChanged
    {
        IBrowseRepositoriesViewModel BrowseRepositoriesViewModel { get; }
        ICreateNewRepositoryViewModel CreateRepositoryViewModel { get; }
        IAddLocalRepositoryViewModel AddRepositoryViewModel { get; }
        bool IsShowing { get;  set; }
        bool IsCloneTabSelected { get; set; }
        bool IsCreateTabSelected { get; set; }

        ReactiveCommand<Unit> ShowWithCreateTabCommand { get; }
        /// <summary>
        /// ShowWithBrowseTabCommand and HideCommand are typed ReactiveCommand&lt;object&gt;, while
        /// the other two are ReactiveCommand&lt;Unit&gt;.
        /// </summary>
        ReactiveCommand<object> ShowWithBrowseTabCommand { get; }
        ReactiveCommand<object> HideCommand { get; }
        ReactiveCommand<Unit> ResetCreateRepositoryViewCommand { get; }
    }
}

/*
 * Reactive shell that shows one modal screen at a time. It exposes the active item as an object
 * and as an IModalScreen, with a showing flag and show and hide calls.
 */
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IModalShell : IReactiveObject
    {
        object ModalActiveItem { get; set; }
        bool ModalItemShowing { get; }
        void ShowModalView(IModalScreen viewModel);
        void HideModalView();
        IModalScreen ModalActiveItemViewModel { get; }
    }
}

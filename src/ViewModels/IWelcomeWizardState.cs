/*
 * Reactive object holding one settable flag: whether the welcome wizard is showing.
 */
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IWelcomeWizardState : IReactiveObject
    {
        bool IsWelcomeWizardShowing { get; set; }
    }
}

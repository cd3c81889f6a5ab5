/*
 * Holds one change-notifying flag for whether the welcome wizard is showing. The Shared policy
 * gives every importer the same instance.
 */
using System.ComponentModel.Composition;
using ReactiveUI;


namespace GitHub.ViewModels
{
    [Export(typeof(IWelcomeWizardState))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WelcomeWizardState : ReactiveObject, IWelcomeWizardState
    {

        public bool IsWelcomeWizardShowing
        {
            get { return isShowing; }
            set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }
        bool isShowing = false;
    }
}

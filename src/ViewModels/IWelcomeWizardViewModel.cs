/*
 * Welcome wizard screen: options plus modal behaviour, a skip-setup command and potential local
 * repository paths.
 */
using GitHub.Models;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IWelcomeWizardViewModel : IOptionsViewModel, IModalScreen
    {
        ReactiveCommand<object> SkipSetupCommand { get; }
        IPotentialGitRepoPath LocalRepos { get; }
    }
}

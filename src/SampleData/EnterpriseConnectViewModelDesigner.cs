/*
 * Supplies an enterprise connection view model with inert commands and an empty server list.
 * HasExistingServers stays false and none of the prompt or connection flags are set.
 */
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.SampleData
{
    public class EnterpriseConnectViewModelDesigner : ReactiveObject, IEnterpriseConnectViewModel
    {
        public EnterpriseConnectViewModelDesigner()
        {
            // Both properties point to a single command instance, so a subscription to one also
            // fires for the other.
            LearnMoreCommand = HideUrlPromptCommand = new ReactiveCommand();
            // The command gets no can-execute source and allows at most one execution at a time.
            ConnectCommand = new ReactiveAsyncCommand(null, 1);

            EnterpriseServers = new ReactiveCollection<EnterpriseServerTileViewModel>();
        }

        public ReactiveCommand LearnMoreCommand { get; private set; }
        public bool HasExistingServers { get; private set; }
        public ReactiveAsyncCommand ConnectCommand { get; private set; }
        public ReactiveCommand HideUrlPromptCommand { get; private set; }
        public bool IsPromptingForUrl { get; set; }
        public double FontSize { get; set; }
        public string EnterpriseUrl { get; set; }
        public bool IsConnectingToEnterprise { get; set; }
        public ReactiveCollection<EnterpriseServerTileViewModel> EnterpriseServers { get; private set; }
    }
}

/*
 * Contract for connecting to an enterprise server: a URL prompt that can be shown or hidden, an
 * asynchronous connect command, a connecting flag, a font size, and the known server tiles.
 */
using GitHub.Models;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    public interface IEnterpriseConnectViewModel : IReactiveNotifyPropertyChanged
    {
        ReactiveCommand LearnMoreCommand { get; }
        bool HasExistingServers { get; }
        ReactiveAsyncCommand ConnectCommand { get; }
        ReactiveCommand HideUrlPromptCommand { get; }
        bool IsPromptingForUrl { get; set; }
        double FontSize { get; set; }
        string EnterpriseUrl { get; set; }
        bool IsConnectingToEnterprise { get; set; }
        ReactiveUI.ReactiveCollection<GitHub.Models.EnterpriseServerTileViewModel> EnterpriseServers { get; }

    }
}

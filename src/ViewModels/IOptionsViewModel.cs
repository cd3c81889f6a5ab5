/*
 * Modal options screen. It covers the storage directory, a custom shell path, usage data and the
 * settings model, a scan command, login commands for GitHub and enterprise, and the list of
 * logged-in users. Shell and theme choices come with flags for theme changes, and a login control
 * view model.
 */
using GitHub.Extensions;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IOptionsViewModel : IModalScreen
    {
        string StorageDirectory { get; set; }
        string CustomShellPathToExe { get; set; }
        bool IsCustomShellSelected { get; }
        bool SendUsageData { get; set; }
        IUserSettingsModel Settings { get; }
        ReactiveCommand<System.Reactive.Unit> Scan { get; }
        ReactiveCommand<object> GotoLoginCommand { get; }
        ReactiveCommand<object> GotoEnterpriseLoginCommand { get; }
        ReactiveList<ILoggedInUserViewModel> LoggedInUsers { get; }

        /// <summary>
        /// Shells and themes both use the selection helper over MenuItem, so one menu item type
        /// drives both choices.
        /// </summary>
        SelectionCollectionHelper<MenuItem> Shells { get; }
        SelectionCollectionHelper<MenuItem> Themes { get; }

        bool ShowThemeHasChanged { get; }
        bool ShowThemeSelection { get; }

        string SaveButtonText { get; }

        void RefreshingSettings();

        ILoginControlViewModel LoginControlViewModel { get; }
    }
}

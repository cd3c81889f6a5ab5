/*
 * Exported confirmation dialog for logging out. The constructor requires an app context and builds
 * the message once, naming the host kind at that moment. Logout blocks until the GitHub host
 * finishes logging out, then closes the dialog with a true result.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels
{
    [Export(typeof(LogoutViewModel))]
    public class LogoutViewModel : ReactiveModalScreen
    {
        [ImportingConstructor]
        public LogoutViewModel(IAppContext appContext)
        {
            // Throws if appContext is null, before anything reads from it.
            Ensure.ArgumentNotNull(appContext, "appContext");

            AppContext = appContext;
            // Any host that is not IsGitHub is named as the enterprise service in the
            // message.
            string host = (AppContext.Get<IRepositoryHosts>().GitHubHost.IsGitHub) ? "GitHub" : "GitHub:Enterprise";
            LogoutMessage = String.Format(CultureInfo.InvariantCulture, "Are you sure you want to log out of your {0} account? By default your user data is cached so that you don't have to log in again the next time you run the app.", new object[] { host });
        }

        protected IAppContext AppContext
        {
            get;
            private set;
        }

        public string LogoutMessage
        {
            get;
            private set;
        }

        public void Logout()
        {
            // Wait blocks the calling thread until the logout completes; if it fails, the
            // exception propagates and TryClose is not reached, so the dialog stays open.
            AppContext.Get<IRepositoryHosts>().GitHubHost.LogOut().Wait();
            // The true result tells whoever opened the modal that the logout was confirmed and
            // done.
            TryClose(true);
        }
    }
}

/*
 * Extension methods on IServiceProvider: a typed service lookup, and a staff check that uses that
 * lookup to resolve the dashboard accounts list view model and reads the signed-in user from its
 * GitHub host model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GitHub.Helpers;
using GitHub.ViewModels;

namespace GitHub.Models
{
    public static class AppContextExtensions
    {
        public static T Get<T>(this IServiceProvider serviceProvider) where T : class
        {
            Ensure.ArgumentNotNull(serviceProvider, nameof(serviceProvider));
            // The "as" cast means a missing service, or one not of type T, yields null rather than
            // an exception.
            return serviceProvider.GetService(typeof (T)) as T;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "serviceProvider")]
        public static bool IsGitHubStaff(this IServiceProvider serviceProvider)
        {
            var haveADogInThisFight = serviceProvider.Get<IDashboardAccountsListViewModel>();
            // A null at any step (no view model, no GitHub host or no model) counts as not staff.
            if (haveADogInThisFight?.GitHubHost?.Model == null)
                return false;

            var host = haveADogInThisFight.GitHubHost.Model;
            // Requires a logged-in host with a user; only then is the user's own flag returned.
            return host.IsLoggedIn && host.User != null && host.User.IsGitHubStaff;
        }
    }
}

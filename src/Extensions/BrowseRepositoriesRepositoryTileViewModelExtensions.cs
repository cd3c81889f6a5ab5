/*
 * Builds the "View on" label for a repository tile, choosing the host name from the tile's web
 * page URL.
 */
using GitHub.Helpers;
using GitHub.ViewModels;
using System.Globalization;

namespace GitHub.Extensions
{
    public static class BrowseRepositoriesRepositoryTileViewModelExtensions
    {
        public static string GetViewOnHostLabel(this IBrowseRepositoriesRepositoryTileViewModel repoModel)
        {
            Ensure.ArgumentNotNull(repoModel, nameof(repoModel));

            // A null URL counts as GitHub. Only a non-null URL whose host is not github.com gives
            // GitHub Enterprise.
            var host = repoModel.WebPageUrl != null && !repoModel.WebPageUrl.HasGitHubDotComHost() ?
                "GitHub Enterprise" : "GitHub";

            return string.Format(CultureInfo.InvariantCulture, "View on {0}", host);
        }
    }
}

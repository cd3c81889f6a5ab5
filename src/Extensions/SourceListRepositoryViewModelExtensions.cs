/*
 * Searches a list of repository view models for the upstream repository, or the forks, that match
 * a clone URL, comparing the models' URLs.
 */
using System.Collections.Generic;
using System.Linq;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.Extensions
{
    public static class SourceListRepositoryViewModelExtensions
    {
        public static ISourceListRepositoryViewModel FindUpstreamRepository(
            this IEnumerable<ISourceListRepositoryViewModel> repositories,
            UriString cloneUrl)
        {
            // A null URL gives null here, but FindForks gives an empty array for it.
            if (cloneUrl == null)
                return null;

            // Only non-fork entries qualify. If several match, the first in enumeration order
            // wins.
            return repositories
                .FirstOrDefault(x => !x.Model.IsFork && x.Model.CloneUrl == cloneUrl);
        }

        public static IReadOnlyList<ISourceListRepositoryViewModel> FindForks(
            this IEnumerable<ISourceListRepositoryViewModel> repositories,
            UriString cloneUrl)
        {
            if (cloneUrl == null)
                return new ISourceListRepositoryViewModel[0];

            // Matches forks on their upstream clone URL, not their own URL, and copies the result
            // into a list.
            return repositories.Where(x =>
                x.Model.IsFork &&
                x.Model.UpstreamCloneUrl == cloneUrl).ToList();
        }
    }
}

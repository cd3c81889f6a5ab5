/*
 * Plain holder for per-repository settings: ignore and attributes text, origin URI and a
 * HeuristicTreeInformation value.
 */
using GitHub.Helpers;

namespace GitHub.Models
{
    public class RepositorySettings
    {
        public string GitIgnore { get; set; }
        public string GitAttributes { get; set; }
        public string OriginUri { get; set; }
        public HeuristicTreeInformation RepoEndingInfo { get; set; }

        public RepositorySettings()
        {
        }
    }
}

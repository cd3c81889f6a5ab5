/*
 * Holds settings for a commit query: what to include or hide, each given as an object and as a
 * glob, and how many commits to take (20 by default).
 */
namespace GitHub.Helpers
{
    public class CommitFilter
    {
        public CommitFilter()
        {
            NumberOfCommits = 20;
        }

        public object Include { get; set; }
        public string IncludeGlob { get; set; }
        public object Hide { get; set; }
        public string HideGlob { get; set; }
        public int NumberOfCommits { get; set; }
    }
}

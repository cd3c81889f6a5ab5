using Octokit;

namespace GitHub.Api
{
    /// <summary>
    /// A user account as the host's API returns it (GET user).
    /// </summary>
    public class GitHubUser : User
    {
    }
}

namespace GitHub.Api
{
    /// <summary>
    /// An organization the signed-in user belongs to (GET user/orgs); it is shown as an account like a user.
    /// </summary>
    public class GitHubOrganization : GitHubUser
    {
    }
}

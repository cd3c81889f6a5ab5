namespace GitHub.Api
{
    /// <summary>
    /// An account that can be mentioned in a repository (its assignees), as cached for auto-completion.
    /// </summary>
    public class AccountMention
    {
        public string Login { get; set; }
        public string Name { get; set; }
        public string AvatarUrl { get; set; }
    }
}

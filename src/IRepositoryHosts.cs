using ReactiveUI;

namespace GitHub
{
    /// <summary>
    /// The hosts the program knows: the public service, the one enterprise server (the
    /// disconnected placeholder when there is none) and the local repositories.
    /// </summary>
    public partial interface IRepositoryHosts : IReactiveObject
    {
        IRepositoryHost GitHubHost { get; }

        /// <summary>
        /// Setting null leaves the disconnected placeholder. The server is remembered for the next
        /// start.
        /// </summary>
        IRepositoryHost EnterpriseHost { get; set; }

        IRepositoryHost LocalRepositoriesHost { get; }
        bool IsLoggedInToAnyHost { get; }
    }
}

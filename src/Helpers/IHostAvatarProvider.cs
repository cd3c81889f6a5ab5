/*
 * Declares lookup of an avatar provider by base URL string or by repository model.
 */
using GitHub.Models;

namespace GitHub.Helpers
{
    public interface IHostAvatarProvider
    {
        IAvatarProvider Get(string gitHubBaseUrl);
        IAvatarProvider Get(IRepositoryModel repository);
    }
}

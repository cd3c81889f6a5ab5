/*
 * One shared factory part; each Create builds a new client for the host, so clients share no
 * sign-in.
 */
using System.ComponentModel.Composition;

namespace GitHub.Api
{
    [Export(typeof(IApiClientFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApiClientFactory : IApiClientFactory
    {
        public IApiClient Create(HostAddress hostAddress)
        {
            return new ApiClient(hostAddress);
        }
    }
}

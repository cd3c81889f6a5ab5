/*
 * Declares a contract that turns a HostAddress into an IApiClient instance.
 */
using GitHub.Primitives;

namespace GitHub.Api
{
    public interface IApiClientFactory
    {
        IApiClient Create(HostAddress hostAddress);
    }
}

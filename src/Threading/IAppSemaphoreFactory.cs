/*
 * Produces IAppSemaphore instances for callers that need one.
 */
namespace GitHub.Threading
{
    public interface IAppSemaphoreFactory
    {
        IAppSemaphore Create();
    }
}

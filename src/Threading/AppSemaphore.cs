/*
 * Wraps a named semaphore that starts at zero with a maximum of one, so Wait blocks until some
 * process calls Release; AlreadyExists records whether that name was already open.
 */
using System.Threading;

namespace GitHub.Threading
{
    public sealed class AppSemaphore : IAppSemaphore
    {
        readonly Semaphore semaphore;

        public AppSemaphore(string name)
        {
            bool createdNew;
            semaphore = new Semaphore(0, 1, name, out createdNew);
            AlreadyExists = !createdNew;
        }

        public bool AlreadyExists { get; private set; }

        public void Release()
        {
            semaphore.Release();
        }

        public void Wait()
        {
            semaphore.WaitOne();
        }

        public void Dispose()
        {
            semaphore.Dispose();
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.Globalization;

namespace GitHub.Threading
{
    /// <summary>
    /// Every semaphore it creates has the same per-user name, so all instances of the program run
    /// by one user share it.
    /// </summary>
    [Export(typeof(IAppSemaphoreFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AppSemaphoreFactory : IAppSemaphoreFactory
    {
        readonly string name;

        public AppSemaphoreFactory() : this(string.Format(CultureInfo.InvariantCulture, "GitHubDesktopInstance-{0}", Environment.UserName))
        {
        }

        public AppSemaphoreFactory(string name)
        {
            Ensure.ArgumentNotNullOrEmptyString(name, "name");
            this.name = name;
        }

        public IAppSemaphore Create()
        {
            return new AppSemaphore(name);
        }
    }
}

/*
 * Shared exported factory that builds publish view models for a given repository and host, handing
 * each one the single browser it was constructed with.
 */
using System.ComponentModel.Composition;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels
{
    [Export(typeof(IPublishToHostFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PublishToHostFactory : IPublishToHostFactory
    {
        readonly IBrowser browser;

        [ImportingConstructor]
        public PublishToHostFactory(IBrowser browser)
        {
            Ensure.ArgumentNotNull(browser, nameof(browser));

            this.browser = browser;
        }

        /// <summary>
        /// Each call returns a new view model; only the browser instance is shared between them.
        /// </summary>
        public IPublishToHostViewModel CreateForHost(IRepositoryViewModel repository, IRepositoryHost host)
        {
            return new PublishToHostViewModel(repository, host, browser);
        }
    }
}

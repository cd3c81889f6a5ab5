using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// Asks a server whether it is an enterprise server: one answers site/sha with 200.
    /// </summary>
    [Export(typeof(IEnterpriseProbe))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EnterpriseProbe : IEnterpriseProbe
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public IObservable<EnterpriseProbeResult> Probe(Uri enterpriseBaseUrl)
        {
            Ensure.ArgumentNotNull(enterpriseBaseUrl, nameof(enterpriseBaseUrl));

            // A server that answers otherwise is no enterprise server; one that doesn't answer at
            // all is unavailable.
            return Observable.FromAsync(() => httpClient.GetAsync(new Uri(enterpriseBaseUrl, "site/sha")))
                .Select(response =>
                {
                    using (response)
                        return response.StatusCode == HttpStatusCode.OK ? EnterpriseProbeResult.Ok : EnterpriseProbeResult.Failed;
                })
                .Catch<EnterpriseProbeResult, Exception>(ex =>
                {
                    log.Info("Probing '{0}' failed: {1}", enterpriseBaseUrl, ex.Message);
                    return Observable.Return(EnterpriseProbeResult.NotFound);
                });
        }
    }
}

/*
 * Declares a probe of an enterprise base URL that reports one of three outcomes as an observable.
 */
using System;
using System.ComponentModel;

namespace GitHub.Helpers
{
    public enum EnterpriseProbeResult
    {
        Ok,
        /// <summary>
        /// Description attributes attach readable text to the two failure values; Ok has none.
        /// </summary>
        [Description("Enterprise is unavailable")]
        NotFound,
        [Description("The Enterprise URL isn't valid")]
        Failed
    }

    public interface IEnterpriseProbe
    {
        IObservable<EnterpriseProbeResult> Probe(Uri enterpriseBaseUrl);
    }
}

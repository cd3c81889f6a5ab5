/*
 * Client settings whose base predicate always returns true.
 */
using GitHub.Api;

namespace GitHub.SampleData
{
    public class RestClientSettingsDesigner : RestClientSettings
    {
        public RestClientSettingsDesigner() : base(() => true) {}
    }
}

/*
 * Builds billing page addresses against the web address of an account's host. Users get the
 * personal account page; any other account gets its organization page.
 */
using System;
using System.Globalization;
using GitHub.Models;

namespace GitHub.Helpers
{
    /// <summary>
    /// Pages of an account on its host's web site.
    /// </summary>
    public static class GitHubUrls
    {
        public static string Billing(this IAccount account)
        {
            Ensure.ArgumentNotNull(account, nameof(account));

            return account.IsUser
                ? new Uri(account.Host.Address.WebUri, "account/billing").ToString()
                : OrganizationBilling(account);
        }

        public static string OrganizationBilling(this IAccount account)
        {
            Ensure.ArgumentNotNull(account, nameof(account));

            // Escaping the login keeps it a single path segment. For the login acme-org, the
            // relative part is organizations/acme-org/settings/billing, resolved against the
            // host's web address.
            return new Uri(account.Host.Address.WebUri, string.Format(CultureInfo.InvariantCulture,
                "organizations/{0}/settings/billing", Uri.EscapeDataString(account.Login))).ToString();
        }
    }
}

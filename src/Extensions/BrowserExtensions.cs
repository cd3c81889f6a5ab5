/*
 * Extension methods on IBrowser that turn repository models, accounts and fixed support addresses
 * into browser navigation. The repository overloads do nothing for a null, unhosted or URL-less
 * target, so callers need no pre-check. String addresses go through the OpenUrl(string) overload,
 * which parses them before handing a Uri on.
 */
using GitHub.Helpers;
using NLog;
using GitHub.Models;
using System;
using System.Globalization;
using GitHub.ViewModels;

namespace GitHub.Extensions
{
    public static class BrowserExtensions
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void ViewInBrowser(this IBrowser browser, IRepositoryModel repositoryModel)
        {
            Ensure.ArgumentNotNull(browser, "browser");

            // An unhosted repository has no web page to show, so the call does nothing rather than
            // failing.
            if (repositoryModel == null || !repositoryModel.IsHosted)
                return;

            browser.OpenUrl(repositoryModel.WebPageUrl);
        }

        public static void ViewInBrowser(this IBrowser browser, IBrowseRepositoriesRepositoryTileViewModel repositoryModel)
        {
            Ensure.ArgumentNotNull(browser, "browser");

            if (repositoryModel == null || repositoryModel.WebPageUrl == null)
                return;

            browser.OpenUrl(repositoryModel.WebPageUrl);
        }

        public static void OpenUrl(this IBrowser browser, string url)
        {
            Uri uri;
            // Null, relative or malformed strings fail TryCreate; the problem is only logged, so a
            // bad URL never throws into the UI.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                log.Warn(CultureInfo.InvariantCulture, "Could not open the url '{0}' because it is not valid.", url);
                return;
            }

            browser.OpenUrl(uri);
        }

        public static void OpenBillingUrl(this IBrowser browser, IAccount account)
        {
            // A null account is treated like a user account and gets the personal billing page;
            // only non-user accounts get an address built from the account.
            var billingPromoUrl = account == null || account.IsUser ?
                "https://codehost.example/account/billing" :
                GitHubUrls.OrganizationBilling(account);

            browser.OpenUrl(billingPromoUrl);
        }

        public static void OpenContactSupportUrl(this IBrowser browser)
        {
            browser.OpenUrl("https://codehost.example/contact?from_windows_app=1");
        }
    }
}

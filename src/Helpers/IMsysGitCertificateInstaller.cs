/*
 * Declares installing either a system-derived or a stock certificate bundle, each returning a Unit
 * observable. It also exposes the names and paths of the Custom and Stock bundles.
 */
using GitHub.Extensions;
using GitHub.Primitives;
using System;
using System.Reactive;

namespace GitHub.Helpers
{
    public interface IMsysGitCertificateInstaller
    {
        IObservable<Unit> InstallSystemDerivedCertificateBundle();
        IObservable<Unit> InstallStockCertificateBundle();

        string CustomCertificateAuthorityBundleName { get; }

        string CustomCertificateAuthorityBundlePath { get; }

        string StockCertificateAuthorityBundleName { get; }

        string StockCertificateAuthorityBundlePath { get; }
    }
}

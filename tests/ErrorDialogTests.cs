/*
 * Runs the error dialog view models and the git certificate installer against real files and
 * stores. The constructor points XDG_DATA_HOME at a fresh temporary folder before anything reads a
 * path, creates the folders the tests write the stock bundle and gitconfig into, and creates
 * whichever Mono user certificate store folders were missing. Dispose undoes all of it: it
 * restores the variable, deletes the temporary folder, removes the host certificate from the
 * current user's Root store, and deletes only the store folders it made. The two certificate tests
 * share gitCertificates, which reads the stock bundle and writes the custom bundle plus git's
 * system config.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.PortableGit.Helpers;
using GitHub.Services;
using GitHub.ViewModels;
using LibGit2Sharp;
using ReactiveUI.Xaml;
using Xunit;

namespace GitHub.Tests
{
    // Error / message dialogs: the SSH error dialog shows a user error until one of its options
    // answers; the untrusted-certificate dialog trusts a self-signed certificate for the user and for
    // git, whose certificate bundle the start-up also builds.
    public class ErrorDialogTests : IDisposable
    {
        // Self-signed, valid 2020-2120 and 2000-2001.
        const string hostCertificate = "MIIBwTCCASqgAwIBAgIUCgs4EtzIIEsJRzIeDOWn5TRLQ0wwDQYJKoZIhvcNAQELBQAwHDEaMBgGA1UEAwwRZ2l0LnN0YW5kLWluLnRlc3QwIBcNMjAwMTAxMDAwMDAwWhgPMjEyMDAxMDEwMDAwMDBaMBwxGjAYBgNVBAMMEWdpdC5zdGFuZC1pbi50ZXN0MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDsjtCKH7jJuBUCGtIwtKoxNkS2x/u1etDlzsOhICqsk9m5jo7tc6SiWIxknDoPZAIup4spxfqnonY6Qgs18eP2IzrvTkpETCZQcaXuH1oeW3/p1HKz+dp2WZt2qd6uGXS6PwGfdeBY2AgJDLa9mCNSpZWnNeWJOGpMFqlRgTauowIDAQABMA0GCSqGSIb3DQEBCwUAA4GBALrP8JX7EQBZ7G5p53ugI5hzpu20gaZYugbtTw+ag9JbfS8FfKRv+nXa4ZxjmT9CxzfJ+kA4lImXKdn6+9mmQ0LMNWt9/T8EaESg295konq5ZPlY1oWWRXKTfuts+dAAz9B+mL9YoGHo/QEYhgoo5pplIacFQJNHYnbEujmN5mit";
        /// <summary>
        /// Its validity has ended, so the bundle test expects nothing naming it in the custom
        /// bundle.
        /// </summary>
        const string expiredCertificate = "MIIBxzCCATCgAwIBAgIUFcyLSIDHzv5VYUwm82qp+H++aIYwDQYJKoZIhvcNAQELBQAwIDEeMBwGA1UEAwwVZXhwaXJlZC5zdGFuZC1pbi50ZXN0MB4XDTAwMDEwMTAwMDAwMFoXDTAxMDEwMTAwMDAwMFowIDEeMBwGA1UEAwwVZXhwaXJlZC5zdGFuZC1pbi50ZXN0MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDVDwku0Q++kmlJLLYh3RAD36kivfDmBrPp4thZHEAEWmZ564m3gjD43Wy4UKcSkRdAUOU2vAW74cP2IJFc/RGgCvVP3Z+QRb44wIE5h7WwojUwAbC0loCt6ONoBH6O0/ICoD23IUES0gWIFOVfvwyj1FSmgz8PwE1l2tfnGiTq5wIDAQABMA0GCSqGSIb3DQEBCwUAA4GBAExxmP19RXX1EVj8OpLLT2a9reTeGPf4uvV2uVlvm/eO8l6ICxStn1/7BJVejuLRLQ5hoY8HI7wfVfcfwQsOBNZ7v2qVcpe46pTE4Yd1y5WMTFmvkYWedKb/9YCb5mctAQ9uHWsbNPGe/r/5M8yLCrMgU2B5ehzljC/ZomX3xakw";
        // Mono keeps the current user's certificate stores here (Windows always has them).
        static readonly string userStores = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs");

        /// <summary>
        /// A GUID in the N format (32 hex digits, no hyphens) keeps each test's folder apart from
        /// every other run.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "dialogs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can restore it; if it was unset this is null, and setting the variable
        /// back to null removes it again.
        /// </summary>
        readonly string xdgDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Only the store folders this class created, so Dispose never deletes certificate stores
        /// the user already had.
        /// </summary>
        readonly string[] storesMade;
        readonly PortableGitManager portableGit;
        readonly MsysGitCertificateInstaller gitCertificates;

        public ErrorDialogTests()
        {
            // Git's bundle and config go to the portable Git folder under a temporary local
            // application data folder (Mono takes it from XDG_DATA_HOME).
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            // These are real objects, so every path they give follows from the XDG_DATA_HOME value
            // set just above.
            var os = new OperatingSystemFacade(new GitHubEnvironment(new OperatingSystemInfo()));
            portableGit = new PortableGitManager(os, new ProgramInfo(), new ZipFileArchive());
            gitCertificates = new MsysGitCertificateInstaller(portableGit, os, new ConfigurationFactory(portableGit, os));
            // The tests write gitconfig and the stock bundle here, and File.WriteAllText does not
            // create missing folders.
            Directory.CreateDirectory(portableGit.EtcDirectoryPath);
            Directory.CreateDirectory(Path.GetDirectoryName(gitCertificates.StockCertificateAuthorityBundlePath));
            // The parent folder comes before Trust and CA, and the filter keeps only the missing
            // ones. For example, if the parent and CA already exist, only Trust is created and
            // later deleted.
            storesMade = new[] { userStores }.Concat(new[] { "Trust", "CA" }.Select(s => Path.Combine(userStores, s)))
                .Where(s => !Directory.Exists(s)).ToArray();
            foreach (var store in storesMade)
                Directory.CreateDirectory(store);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdgDataHome);
            Directory.Delete(root, true);
            // Undoes the root-store install done by the certificate test, so the user's store does
            // not keep the certificate after the run.
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(new X509Certificate2(Convert.FromBase64String(hostCertificate)));
            }
            // Children are deleted first; the Exists check skips folders that a recursive delete
            // of a parent already removed.
            foreach (var store in storesMade.Reverse())
                if (Directory.Exists(store)) Directory.Delete(store, true);
        }

        [Fact]
        public void ShowsTheErrorUntilARecoveryOptionAnswers()
        {
            var dialog = new ErrorDialogViewModel();
            var retry = new RecoveryCommand("Retry", _ => RecoveryOptionResult.RetryOperation);
            var error = new UserError("Push failed", recoveryOptions: new[] { retry },
                innerException: new Exception("Permission denied (publickey)."));
            RecoveryOptionResult? answer = null;

            // The subscription records the recovery result; showing happens at once, so the dialog
            // is open before any option runs.
            dialog.Show.ExecuteAsync(error).Subscribe(x => answer = x);

            Assert.True(dialog.IsShowing);
            // The message shown is the inner exception's text, not the error's own "Push failed"
            // text.
            Assert.Equal("Permission denied (publickey).", dialog.ErrorMessage);
            // Running the recovery command answers the pending Show with RetryOperation, which
            // also closes the dialog.
            retry.Execute(null);
            Assert.Equal(RecoveryOptionResult.RetryOperation, answer);
            Assert.False(dialog.IsShowing);
        }

        [Fact]
        public void ShowingSomethingOtherThanAUserErrorFails()
        {
            var dialog = new ErrorDialogViewModel();
            Exception thrown = null;
            // Subscribed before executing, so the failure is captured here.
            dialog.Show.ThrownExceptions.Subscribe(x => thrown = x);

            // A string is not a UserError, so Show fails with InvalidOperationException and the
            // dialog never opens.
            dialog.Show.Execute("not an error");

            Assert.IsType<InvalidOperationException>(thrown);
            Assert.False(dialog.IsShowing);
        }

        // Install the certificate bundle for git (a start-up step): the bundle holds the
        // trusted certificates still valid, and git's system config points at it.
        [Fact]
        public void GitsCertificateBundleHoldsTheValidTrustedCertificatesAndGitsConfigNamesIt()
        {
            // The stock bundle holds both certificates as PEM blocks built by Pem.
            File.WriteAllText(gitCertificates.StockCertificateAuthorityBundlePath, Pem(hostCertificate) + Pem(expiredCertificate));

            gitCertificates.InstallSystemDerivedCertificateBundle().Wait();

            var bundle = File.ReadAllText(gitCertificates.CustomCertificateAuthorityBundlePath);
            Assert.Contains("CN=git.stand-in.test", bundle);
            Assert.DoesNotContain("expired", bundle);
            // The config holds this exact relative value, not the full
            // CustomCertificateAuthorityBundlePath.
            Assert.Equal("/ssl/certs/ca-bundle-ghfw.crt", GitsSystemConfig("http.sslCAinfo"));
        }

        // Untrusted certificate: a self-signed host certificate may be installed; it goes
        // into the user's root store and git's bundle, and the failed operation is retried.
        [Fact]
        public void UntrustedSelfSignedCertificateIsTrustedForTheUserAndGitThenRetried()
        {
            // With an empty stock bundle, the custom bundle can only name the host certificate
            // through the install step.
            File.WriteAllText(gitCertificates.StockCertificateAuthorityBundlePath, "");
            var certificate = new X509Certificate2(Convert.FromBase64String(hostCertificate));
            // The browser is not used on this path, so its Lazy yields null; both installers are
            // real.
            var dialog = new CertificateErrorDialogViewModel(new Lazy<IBrowser>(() => null),
                new Lazy<ISystemCertificateInstaller>(() => new SystemCertificateInstaller()), new Lazy<IMsysGitCertificateInstaller>(() => gitCertificates));
            // Replay with Connect subscribes at once, which opens the dialog, and keeps the
            // answer. The answer arrives during InstallCertificate, so answer.Wait() still gets it
            // afterwards.
            var answer = dialog.Show(new CertificateNotTrustedUserError(certificate, SslPolicyErrors.RemoteCertificateChainErrors)).Replay();
            answer.Connect();
            // A chain error on a self-signed certificate is expected to select the self-signed
            // view and allow installing.
            Assert.True(dialog.IsShowing && dialog.ShowSelfSigned && dialog.CertificateInstallationIsAllowed);
            Assert.Equal("git.stand-in.test", dialog.CertificateSubjectNames);

            // Blocks until the install into both the root store and git's bundle has finished.
            dialog.InstallCertificate.ExecuteAsync().Wait();

            Assert.Equal(RecoveryOptionResult.RetryOperation, answer.Wait());
            Assert.False(dialog.IsShowing);
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // X509Certificate2 equality compares issuer and serial number, so a store copy
                // matches the certificate built here.
                Assert.Contains(certificate, store.Certificates.Cast<X509Certificate2>());
            }
            Assert.Contains("CN=git.stand-in.test", File.ReadAllText(gitCertificates.CustomCertificateAuthorityBundlePath));
            Assert.Equal("/ssl/certs/ca-bundle-ghfw.crt", GitsSystemConfig("http.sslCAinfo"));
        }

        /// <summary>
        /// Loads only the portable Git gitconfig as the System level, leaving the repository,
        /// global and xdg locations null. If the key is absent, Get returns null and reading Value
        /// throws, which fails the test.
        /// </summary>
        string GitsSystemConfig(string key)
        {
            using (var config = Configuration.BuildFrom(null, null, null, Path.Combine(portableGit.EtcDirectoryPath, "gitconfig")))
                return config.Get<string>(key, ConfigurationLevel.System).Value;
        }

        /// <summary>
        /// The base64 stays on one line, and each block ends with a newline so concatenated blocks
        /// stay apart.
        /// </summary>
        static string Pem(string certificate)
        {
            return "-----BEGIN CERTIFICATE-----\n" + certificate + "\n-----END CERTIFICATE-----\n";
        }
    }
}

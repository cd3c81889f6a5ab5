using System;

namespace GitHub.Helpers
{
    /// <summary>
    /// Each startup step is a separate call. Nothing in this contract enforces their order, so the
    /// caller decides it.
    /// </summary>
    public interface IStartupManager : IDisposable
    {
        void StartCrashManager();
        void StartUsageTracker();
        void HandleCommandLine();
        void LogStartup();
        void InstallUrlProtocolHandler();
        void InstallShortcuts();
        void RegisterForApplicationRecovery();
        void PrepareUserSettings();
        void PrepareUserInterface();
        void PreloadImageCaches();
        void RegisterViewLocator();
        /// <summary>
        /// Installs the Windows certificate authority bundle that MsysGit will use.
        /// </summary>
        /// <remarks>
        /// MsysGit installs its own ca-bundle.crt file and will overwrite ours if we don't set the env var.
        /// </remarks>
        void InstallSystemDerivedCertificateBundle();
        void CleanupDeletedDirectories();
        void StartWelcomeSequence();
    }
}

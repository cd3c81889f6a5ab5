/*
 * Exported through MEF. It registers the app with Windows for restart after a failure, passing the
 * --justdied argument with no restart restrictions.
 */
using System.ComponentModel.Composition;
using Microsoft.WindowsAPICodePack.ApplicationServices;

namespace GitHub.Helpers
{
    [Export(typeof(IRestartRecoveryManager))]
    public class RestartRecoveryManager : IRestartRecoveryManager
    {
        public void RegisterForApplicationRecovery()
        {
            ApplicationRestartRecoveryManager.RegisterForApplicationRestart(new RestartSettings("--justdied", RestartRestrictions.None));
        }
    }
}

/*
 * Declares one parameterless, void setup step that writes a script.
 */
namespace GitHub.Helpers
{
    public interface IGitHubShellSetupHelper
    {
        void WriteScriptIfNeeded();
    }
}

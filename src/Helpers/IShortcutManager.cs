/*
 * Declares two parameterless, void operations: Install and Reinstall.
 */
namespace GitHub.Helpers
{
    public interface IShortcutManager
    {
        void Install();
        void Reinstall();
    }
}

/*
 * Wraps taskbar progress: a WPF progress state, plus a current-of-maximum value.
 */
using System.Windows.Shell;

namespace GitHub.Helpers
{
    public interface ITaskbarManagerWrapper
    {
        void SetProgressState(TaskbarItemProgressState state);
        void SetProgressValue(int current, int max);
    }
}

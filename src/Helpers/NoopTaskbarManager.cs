/*
 * Implements ITaskbarManagerWrapper with empty methods, so setting progress state or value has no
 * effect.
 */
using System.Windows.Shell;

namespace GitHub.Helpers
{
    public class NoopTaskbarManager : ITaskbarManagerWrapper
    {
        public void SetProgressState(TaskbarItemProgressState state)
        {
        }

        public void SetProgressValue(int current, int max)
        {
        }
    }
}

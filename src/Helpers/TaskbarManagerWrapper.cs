/*
 * Reports progress to a WPF TaskbarItemInfo, converting a current/max count into the fraction
 * ProgressValue takes, e.g. 3 of 4 becomes 0.75.
 */
using GitHub.Extensions;
using System.Windows.Shell;

namespace GitHub.Helpers
{
    public class TaskbarManagerWrapper : ITaskbarManagerWrapper
    {
        readonly TaskbarItemInfo progressBar;

        public TaskbarManagerWrapper(TaskbarItemInfo progressBar)
        {
            Ensure.ArgumentNotNull(progressBar, "progressBar");
            this.progressBar = progressBar;
        }

        public void SetProgressState(TaskbarItemProgressState state)
        {
            progressBar.ProgressState = state;
        }

        public void SetProgressValue(int current, int max)
        {
            // max is range-checked against 1 before dividing; current is not checked, so values
            // outside 0..max pass straight through.
            Ensure.ArgumentInRange(max, 1, "max");
            progressBar.ProgressValue = (double)current / (double)max;
        }
    }
}

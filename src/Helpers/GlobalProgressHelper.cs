/*
 * Drives the taskbar progress indicator from message bus events. A "GlobalProgressState" message
 * starts or stops tracking a key, and a "GlobalProgressValue" message sets a key's value. Both are
 * dropped whenever shell.ShouldShowProgress is false at the moment they arrive. Active keys are
 * kept in order of first appearance, and the taskbar shows the value of the newest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using GitHub.ViewModels;
using ReactiveUI;
using System.Windows.Shell;

namespace GitHub.Helpers
{
    public class GlobalProgressHelper
    {
        readonly IMessageBus messageBus;
        readonly ITaskbarManagerWrapper taskbarManager;

        public GlobalProgressHelper(IShellView shell, IMessageBus messageBus, ITaskbarManagerWrapper taskbarManager)
        {
            Ensure.ArgumentNotNull(shell, nameof(shell));
            Ensure.ArgumentNotNull(messageBus, nameof(messageBus));
            Ensure.ArgumentNotNull(taskbarManager, nameof(taskbarManager));

            this.taskbarManager = taskbarManager;
            this.messageBus = messageBus;

            this.messageBus.Listen<Tuple<string, bool>>("GlobalProgressState")
                .Where(_ => shell.ShouldShowProgress)
                .Subscribe(x =>
                {
                    if (x.Item2) StartShowingProgress(x.Item1);
                    else StopShowingProgress(x.Item1);
                });

            this.messageBus.Listen<Tuple<string, int>>("GlobalProgressValue")
                .Where(_ => shell.ShouldShowProgress)
                .Subscribe(x =>
                {
                    ShowProgress(x.Item1, x.Item2);
                });
        }

        public Dictionary<string, int> ActionProgressValues = new Dictionary<string, int>();
        public LinkedList<string> Actions = new LinkedList<string>();

        /// <summary>
        /// Stores the value but displays the newest key's value: after starting A and then B,
        /// ShowProgress("A", 50) still shows B's 0, and A's 50 appears only once B stops.
        /// </summary>
        public void ShowProgress(string key, int value)
        {
            ActionProgressValues[key] = value;
            if (!Actions.Contains(key))
                Actions.AddLast(key);
            ShowProgress();
        }

        void ShowProgress()
        {
            var lastKey = Actions.Last.Value;
            var value = ActionProgressValues[lastKey];
            // Each value is shown as a fraction of 100.
            taskbarManager.SetProgressValue(value, 100);
        }

        /// <summary>
        /// Restarting a key resets its value to 0 but keeps its place in the order.
        /// </summary>
        public void StartShowingProgress(string key)
        {
            ActionProgressValues[key] = 0;
            if (!Actions.Contains(key))
                Actions.AddLast(key);
            taskbarManager.SetProgressState(TaskbarItemProgressState.Normal);
        }

        public void StopShowingProgress(string key)
        {
            ActionProgressValues.Remove(key);
            if (Actions.Contains(key))
                Actions.Remove(key);

            // The indicator is hidden only once no keys remain.
            if (Actions.Count == 0)
                taskbarManager.SetProgressState(TaskbarItemProgressState.None);
            else
                ShowProgress();
        }
    }
}

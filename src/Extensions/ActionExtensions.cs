using System;

namespace GitHub.Extensions
{
    public static class ActionExtensions
    {
        /// <summary>
        /// Runs the action until it succeeds, at most retryCount times in all (as Rx's Retry
        /// subscribes); the last failure is thrown.
        /// </summary>
        public static void Retry(this Action action, int retryCount)
        {
            Ensure.ArgumentNotNull(action, nameof(action));

            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception)
                {
                    if (attempt >= retryCount) throw;
                }
            }
        }
    }
}

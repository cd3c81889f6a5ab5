using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// Manages the cleanup of registered cleanup services.
    /// </summary>
    [Export(typeof(CleanupManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CleanupManager
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly ICollection<ICleanupService> cleanupServices;

        [ImportingConstructor]
        public CleanupManager([ImportMany] IEnumerable<ICleanupService> cleanupServices)
        {
            Ensure.ArgumentNotNull(cleanupServices, nameof(cleanupServices));
            // Copied once so each Clean call iterates the same services in the same order. Clean
            // runs them one after another, and a service that fails is logged and skipped so the
            // rest still run.
            this.cleanupServices = cleanupServices.ToList();
        }

        /// <summary>
        /// Leaves cleanupServices null, so the base Clean cannot be used on instances built this
        /// way.
        /// </summary>
        protected CleanupManager()
        {
        }

        /// <summary>
        /// Starts the cleaning process of all registered <see cref="ICleanupService"/>.
        /// </summary>
        public virtual IObservable<Unit> Clean() =>
            // The lazy execution prevent the cleaning to be run inside the MEF composition
            Observable.Defer(() =>
                cleanupServices
                    .Select(s => s.Clean().Catch<Unit, System.Exception>(e => log.LogError<Unit>(string.Format(CultureInfo.InvariantCulture, "Exception thrown while running a cleanup service '{0}", s.GetType().Name), e)))
                    .Concat()
                    .AsCompletion());
    }
}

/*
 * Sends each added repository to every exported IRepositoryHandler in turn. Each handler runs
 * inside its own try block, so a non-fatal exception in one is logged and the remaining handlers
 * still run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Extensions;
using NLog;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Plugins
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPluginManager))]
    public class PluginManager : IPluginManager, IRepositoryHandler
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IEnumerable<IRepositoryHandler> repositoryHandlers;

        [ImportingConstructor]
        public PluginManager([ImportMany] IEnumerable<IRepositoryHandler> repositoryHandlers)
        {
            Ensure.ArgumentNotNull(repositoryHandlers, nameof(repositoryHandlers));

            this.repositoryHandlers = repositoryHandlers;
        }

        public void OnRepositoryAdded(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            // Handlers run one after another in the order the container supplies them.
            repositoryHandlers.ForEach(handler => TryRunAction(() => handler.OnRepositoryAdded(repository)));
        }

        static void TryRunAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Fatal exceptions are rethrown so they stop the loop. Any other exception is
                // logged and swallowed.
                if (ex.IsFatalException())
                    throw;

                log.Error("Exception thrown while running Repository Add Plugin. Moving to next.", ex);
            }
        }
    }
}

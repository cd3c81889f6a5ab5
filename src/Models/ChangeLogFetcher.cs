/*
 * Downloads the change log as JSON from changelog.json, relative to the app's activation URI, and
 * exposes it as an observable. It is exported as a shared MEF part, and its API connection is
 * built lazily from the app context and program, so nothing is resolved until a fetch first
 * subscribes. With no activation URI, the connection is null and the fetch yields an empty
 * ChangeLog instead of a request. A received log is stamped with the main-thread scheduler's
 * current time.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using GitHub.ViewModels;
using NLog;
using Octokit;
using ReactiveUI;

namespace GitHub.Models
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IChangeLogFetcher))]
    public class ChangeLogFetcher : IChangeLogFetcher
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly Lazy<IOperatingSystem> operatingSystem;
        readonly Lazy<IApiConnection> changeLogApiConnection;
        /// <summary>
        /// Relative path; the Connection below takes the activation URI as its base address, so
        /// requests resolve against it.
        /// </summary>
        readonly Uri endPoint = new Uri("changelog.json", UriKind.Relative);
        readonly Lazy<IProgram> program;

        /// <summary>
        /// The MEF entry point: it wraps creation of the connection in a Lazy so the activation URI
        /// is read only on first use.
        /// </summary>
        [ImportingConstructor]
        public ChangeLogFetcher(Lazy<IAppContext> appContext, Lazy<IProgram> program)
            : this(appContext, CreateLazyChangeLogConnection(appContext, program), program)
        {
        }

        /// <summary>
        /// Lets a caller supply the connection directly instead of building it from the app
        /// context.
        /// </summary>
        public ChangeLogFetcher(Lazy<IAppContext> appContext, Lazy<IApiConnection> changeLogApiConnection, Lazy<IProgram> program)
        {
            Ensure.ArgumentNotNull(appContext, nameof(appContext));
            Ensure.ArgumentNotNull(program, nameof(program));

            operatingSystem = new Lazy<IOperatingSystem>(() => appContext.Value.OperatingSystem);
            this.changeLogApiConnection = changeLogApiConnection;
            this.program = program;
        }

        public IObservable<ChangeLog> FetchChangeLog()
        {
            // Defer runs the body on each subscription, so the lazy connection is created at the
            // first subscribe and every subscription sends a new request.
            return Observable.Defer(() =>
            {
                if (ChangeLogApiConnection != null)
                {
                    // WhereNotNull drops a null response, so the sequence then completes without
                    // emitting anything.
                    return (ChangeLogApiConnection.Get<ChangeLog>(endPoint)).ToObservable().WhereNotNull().Do(clog =>
                    {
                        clog.FetchedOn = RxApp.MainThreadScheduler.Now;
                    });
                }
                // This fallback log has a null Releases list and a default FetchedOn.
                return Observable.Return(new ChangeLog());
            });
        }

        IProgram Program { get { return program.Value; } }
        IOperatingSystem OperatingSystem { get { return operatingSystem.Value; } }
        IApiConnection ChangeLogApiConnection { get { return changeLogApiConnection.Value; } }

        static Lazy<IApiConnection> CreateLazyChangeLogConnection(Lazy<IAppContext> appContext, Lazy<IProgram> program)
        {
            Ensure.ArgumentNotNull(appContext, nameof(appContext));
            Ensure.ArgumentNotNull(program, nameof(program));
            // Neither lazy's Value is read here; both are read inside the factory when the
            // connection is first needed.
            return new Lazy<IApiConnection>(() => CreateLogConnection(appContext.Value, program.Value));
        }

        static IApiConnection CreateLogConnection(IAppContext appContext, IProgram program)
        {
            Ensure.ArgumentNotNull(appContext, nameof(appContext));
            Ensure.ArgumentNotNull(program, nameof(program));

            if (appContext.ActivationUri == null)
                log.Error("The ActivationUri is null! This is some bullshit!");

            // A missing activation URI gives a null connection, which FetchChangeLog turns into an
            // empty ChangeLog.
            return appContext.ActivationUri != null ? new ApiConnection(
                new Connection(program.ProductHeader, appContext.ActivationUri))
                : null;
        }
    }
}

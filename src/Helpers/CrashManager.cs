/*
 * Sets up process-wide crash logging when MEF creates its single shared instance. The constructor
 * schedules a one-shot capture of the loaded module list on the task pool 15 seconds later, then
 * hooks the WPF dispatcher's and the AppDomain's unhandled-exception events. Both handlers unwrap
 * composition exceptions and pass the result to LogExceptionAndFlushLog. That method writes an
 * event flagged as fatal, walks nested exceptions, dumps the module list and flushes the log
 * targets. Only the dispatcher path frees memory on OutOfMemoryException, shows an error message
 * with shutdown tied to it, and marks the exception handled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using GitHub.Extensions;
using NLog;
using NLog.Common;
using NLog.Targets;
using ReactiveUI;

namespace GitHub.Helpers
{
    [Export(typeof(CrashManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class CrashManager : IDisposable
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts empty, so a crash within the first 15 seconds dumps no modules; the timer
        /// callback replaces it and FreeUpMemory clears it.
        /// </summary>
        string[] modList = new string[0];

        [ImportingConstructor]
        public CrashManager(IAppLogManager appLogManager)
        {
            // Get list of modules 15 seconds delayed
            var timerSubscription = Observable.Timer(TimeSpan.FromSeconds(15), RxApp.TaskpoolScheduler)
                .Subscribe(_ => {
                    try
                    {
                        // Each entry is the module path plus its hex address range; for example,
                        // base 0x400000 with size 0x2000 gives "path: 0x400000-0x402000".
                        modList = Process.GetCurrentProcess().Modules.OfType<ProcessModule>().Select(
                        x => String.Format(CultureInfo.InvariantCulture, "{0}: 0x{1:x}-0x{2:x}", x.FileName,
                            (long) x.BaseAddress, (long) x.BaseAddress + x.ModuleMemorySize)).ToArray();
                    }
                    catch(Exception e)
                    {
                        // On failure modList keeps its previous value, the empty array.
                        log.Error("Exception occurred trying to get module list", e);
                    }
                });

            // log unhandled exceptions in App()
            if (App.Current != null)
            {
                App.Current.DispatcherUnhandledException +=
                    (o, e) => {
                        var exception = e.Exception.UnwrapCompositionException();

                        // The check runs on the unwrapped exception, so an OutOfMemoryException
                        // inside a composition wrapper still triggers cleanup.
                        var ooex = exception as OutOfMemoryException;
                        if (ooex != null)
                        {
                            FreeUpMemory(timerSubscription);
                        }

                        // Shutdown is tied to the subscription on the observable returned by
                        // ShowUnhandledErrorMessage rather than called directly here.
                        exception.ShowUnhandledErrorMessage()
                            .Subscribe(_ => Application.Current.Shutdown());

                        LogExceptionAndFlushLog(exception, appLogManager);
                        // Marking it handled stops WPF's default termination, so the message and
                        // the shutdown subscription can run.
                        e.Handled = true;
                    };
            }

            // log unhandled exceptions everywhere else
            AppDomain.CurrentDomain.UnhandledException += (o, e) => {
                // This event has no Handled flag, so the handler can only log; the process still
                // terminates afterwards.
                var ex = ((Exception)e.ExceptionObject).UnwrapCompositionException();
                LogExceptionAndFlushLog(ex, appLogManager);
            };
        }

        /// <summary>
        /// Walks the exception tree depth first: the InnerException chain, then each loader
        /// exception of a ReflectionTypeLoadException, then each child of an AggregateException,
        /// recursing into every one.
        /// </summary>
        static void LogInnerExceptions(Logger logger, Exception exceptionObject)
        {
            if (exceptionObject.InnerException != null)
            {
                logger.Error("Inner Exception", exceptionObject.InnerException);
                LogInnerExceptions(logger, exceptionObject.InnerException);
            }

            var loadEx = exceptionObject as ReflectionTypeLoadException;
            if (loadEx != null && loadEx.LoaderExceptions.Length > 0)
            {
                loadEx.LoaderExceptions.ForEach((x) => {
                    log.Error("Loader exception", x);
                    LogInnerExceptions(logger, x);
                });
            }

            var aggregateException = exceptionObject as AggregateException;
            if (aggregateException != null)
            {
                ReadOnlyCollection<Exception> innerExceptions = aggregateException.InnerExceptions;
                innerExceptions.ForEach((x) => {
                    log.Error("Inner Exception", x);
                    LogInnerExceptions(logger, x);
                });
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect", Justification = "We're about to crash anyways. Let's free up some memory to gracefully show an error message if possible.")]
        void FreeUpMemory(IDisposable timerSubscription)
        {
            // Unhook the timer
            timerSubscription.Dispose();

            // Reduce footprint
            modList = new string[0];

            // Time to free up
            GC.Collect();
            // Waiting for finalizers and then collecting again reclaims objects that only became
            // unreachable once their finalizers ran.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        void LogExceptionAndFlushLog(Exception actualException, IAppLogManager appLogManager)
        {
            var logEvent = LogEventInfo.Create(LogLevel.Error, log.Name, "Aieeeeeeee!", actualException);
            // The property marks this event as fatal for the Haystack target; other logged errors
            // lack it.
            logEvent.Properties[HaystackTarget.IsFatalExceptionProperty] = true;
            log.Log(logEvent);

            LogInnerExceptions(log, actualException);

            log.Error("Dumping Loaded Module List");
            modList.ForEach((x) => log.Error(x));

            // flushing the log
            appLogManager.Target.Flush((ex) => { });
            // The ring-buffer dump and the WER report save run only when the app log target is a
            // RingTarget.
            var ringTarget = appLogManager.Target as RingTarget;
            if (ringTarget != null)
            {
                ringTarget.DumpToWriterOrConsole(actualException, null);
                ringTarget.SaveToWerReport();
            }

            appLogManager.FlushLogBeforeExit();
        }

        /// <summary>
        /// Nothing is released: the timer subscription and both event handlers stay attached.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

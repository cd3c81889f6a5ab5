/*
 * Runs a child process through Rx. The first subscription runs it on a long-running task, where
 * two reader tasks turn standard output and standard error into lines and push them into replay
 * subjects under one shared lock. Once both streams end and the process exits, the line subjects
 * complete, and only then does the exit subject yield Unit or a ProcessException built from the
 * collected text. Each Subscribe attaches its observer before starting, so no line or outcome can
 * be missed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace GitHub.IO
{
    /// <summary>
    /// A process that starts on the first subscription to it or to one of its outputs, and runs
    /// once however often it is subscribed. It yields one Unit and completes when the process
    /// exits with 0; any other exit code is a ProcessException. Output (standard output) and
    /// CombinedOutput (standard output and error as they arrive) give the lines written, split at
    /// '\n' and '\r' (git ends its progress lines with '\r'), to every subscriber from the start;
    /// both complete when the process exits.
    /// </summary>
    public class ObservableProcess : IObservable<Unit>
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ProcessStartInfo startInfo;
        readonly bool logOutput;
        /// <summary>
        /// Replay subjects keep every line, so a subscriber that arrives after the process has
        /// finished still gets the whole output and the completion.
        /// </summary>
        readonly ReplaySubject<string> output = new ReplaySubject<string>();
        readonly ReplaySubject<string> combinedOutput = new ReplaySubject<string>();
        readonly AsyncSubject<Unit> exit = new AsyncSubject<Unit>();
        /// <summary>
        /// Both reader tasks share this lock, so their text appends and their OnNext calls on
        /// combinedOutput never overlap.
        /// </summary>
        readonly object gate = new object();
        readonly StringBuilder errorText = new StringBuilder();
        readonly StringBuilder outputText = new StringBuilder();
        int started;

        public ObservableProcess(ProcessStartInfo startInfo, bool logOutput)
        {
            this.startInfo = startInfo;
            this.logOutput = logOutput;
        }

        public IObservable<string> Output
        {
            get { return new StartingObservable<string>(this, output); }
        }

        public IObservable<string> CombinedOutput
        {
            get { return new StartingObservable<string>(this, combinedOutput); }
        }

        public IDisposable Subscribe(IObserver<Unit> observer)
        {
            var subscription = exit.Subscribe(observer);
            Start();
            return subscription;
        }

        void Start()
        {
            // Exchange returns the old value, so only the first caller sees 0 and starts the
            // process; every later or concurrent caller returns here.
            if (Interlocked.Exchange(ref started, 1) == 1) return;
            Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        void Run()
        {
            // E.g. FileName "C:\bin\git.exe" with Arguments "fetch origin" gives "git fetch
            // origin".
            var description = Path.GetFileNameWithoutExtension(startInfo.FileName) + " " + startInfo.Arguments;
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    process.StandardInput.Close();
                    // Both pipes are drained at once, because reading one to its end first could
                    // stall a child that fills the other pipe's buffer. Standard error passes no
                    // subject, so its lines reach only combinedOutput.
                    var readOutput = Task.Factory.StartNew(() => ReadLines(process.StandardOutput, output, outputText), TaskCreationOptions.LongRunning);
                    var readError = Task.Factory.StartNew(() => ReadLines(process.StandardError, null, errorText), TaskCreationOptions.LongRunning);
                    Task.WaitAll(readOutput, readError);
                    process.WaitForExit();

                    // This runs only after both readers have finished, so every line is out before
                    // the outputs complete, and they complete before exit reports.
                    output.OnCompleted();
                    combinedOutput.OnCompleted();

                    if (logOutput)
                    {
                        log.Info("'{0}' exited with {1}\n{2}{3}", description, process.ExitCode, outputText, errorText);
                    }

                    if (process.ExitCode != 0)
                    {
                        // The trimmed standard error is quoted when it has any text; otherwise the
                        // trimmed standard output is quoted.
                        var message = string.Format(CultureInfo.InvariantCulture, "'{0}' failed with exit code {1}: {2}", description, process.ExitCode,
                            errorText.Length > 0 ? errorText.ToString().Trim() : outputText.ToString().Trim());
                        exit.OnError(new ProcessException(message, process.ExitCode, outputText.ToString() + errorText));
                        return;
                    }
                }
                exit.OnNext(Unit.Default);
                exit.OnCompleted();
            }
            catch (Exception ex)
            {
                // This also covers a failed Process.Start. The outputs are completed here too, so
                // their subscribers don't wait forever.
                log.Error(string.Format(CultureInfo.InvariantCulture, "Could not run '{0}'", description), ex);
                output.OnCompleted();
                combinedOutput.OnCompleted();
                exit.OnError(ex);
            }
        }

        /// <summary>
        /// Reads one character at a time, so a progress line ending in '\r' is emitted as soon as
        /// it ends. E.g. "10%\r20%\r\n" yields "10%" and "20%", and "a\n\nb" yields "a", "" and
        /// "b".
        /// </summary>
        void ReadLines(StreamReader reader, ISubject<string> lines, StringBuilder text)
        {
            var line = new StringBuilder();
            var afterCarriageReturn = false;
            int read;
            while ((read = reader.Read()) != -1)
            {
                var c = (char)read;
                lock (gate)
                {
                    text.Append(c);
                }
                // "\r\n" ends one line, not two
                if (c == '\n' && afterCarriageReturn)
                {
                    afterCarriageReturn = false;
                    continue;
                }
                // Set by '\r' alone and cleared by any other character, so only a '\n' that
                // directly follows '\r' is skipped.
                afterCarriageReturn = c == '\r';
                if (c == '\n' || c == '\r')
                {
                    Emit(line.ToString(), lines);
                    line.Clear();
                }
                else
                {
                    line.Append(c);
                }
            }
            // A final line with no line ending is still emitted; an empty remainder is not.
            if (line.Length > 0)
            {
                Emit(line.ToString(), lines);
            }
        }

        void Emit(string line, ISubject<string> lines)
        {
            lock (gate)
            {
                if (lines != null) lines.OnNext(line);
                combinedOutput.OnNext(line);
            }
        }

        /// <summary>
        /// Subscribing to an output starts the process.
        /// </summary>
        class StartingObservable<T> : IObservable<T>
        {
            readonly ObservableProcess process;
            readonly IObservable<T> source;

            public StartingObservable(ObservableProcess process, IObservable<T> source)
            {
                this.process = process;
                this.source = source;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                var subscription = source.Subscribe(observer);
                process.Start();
                return subscription;
            }
        }
    }
}

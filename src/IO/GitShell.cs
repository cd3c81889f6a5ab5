/*
 * Starts git processes for the rest of the program. Execute builds a ProcessStartInfo with
 * redirected UTF-8 streams and wraps it in an ObservableProcess. ExecuteProgress runs one such
 * process and turns git's progress lines into a percentage. Its failures pass through
 * GitProcessErrorFilter, so subscribers see the specific git exception; Execute alone does not
 * reparse.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GitHub.PortableGit.Helpers;
using NLog;

namespace GitHub.IO
{
    /// <summary>
    /// Runs the git that the portable Git manager finds.
    /// </summary>
    [Export(typeof(IGitProcessExecutor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitShell : IGitProcessExecutor
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captures the digits before a percent sign, e.g. 45 from "Receiving objects:  45%
        /// (9/20)".
        /// </summary>
        static readonly Regex percentRegex = new Regex(@"(\d+)%", RegexOptions.CultureInvariant);

        readonly IPortableGitManager portableGitManager;

        [ImportingConstructor]
        public GitShell(IPortableGitManager portableGitManager)
        {
            this.portableGitManager = portableGitManager;
        }

        public ObservableProcess Execute(string arguments, bool logOutput)
        {
            // With no working directory, git runs in this process's current directory.
            return Execute(arguments, null, logOutput);
        }

        public ObservableProcess Execute(string arguments, string workingDirectory, bool logOutput)
        {
            var git = portableGitManager.GitExecutablePath;
            // The arguments are logged exactly as given.
            log.Info("Running git {0} in '{1}'", arguments, workingDirectory);
            var startInfo = new ProcessStartInfo(git, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }
            return new ObservableProcess(startInfo, logOutput);
        }

        /// <summary>
        /// The bar runs from 0 to firstSegment while git starts, then splits the rest in three
        /// for compressing, receiving and resolving; e.g. with 10, "Receiving objects:  45%" is
        /// 40 + 45% of 30 = 53. Every line is reported with the value reached so far, and the end
        /// with 100 and progressText.
        /// </summary>
        public IObservable<ProgressResult> ExecuteProgress(string arguments, string progressText, string workingDirectory, int firstSegment)
        {
            // Defer creates a new process and a fresh current value for each subscription. Without
            // it, the process would be built once at call time and the state shared.
            return Observable.Defer(() =>
            {
                // Integer division: firstSegment 10 gives 30, and 0 gives 33, so the three phases
                // then top out at 99. In that case only the completion value reaches 100.
                var normalSegment = (100 - firstSegment) / 3;
                var current = 0;
                var process = Execute(arguments, workingDirectory, true);
                var lines = process.CombinedOutput.Select(line =>
                {
                    // "Compressing objects:" is matched anywhere, for example after "remote: ",
                    // and the other two only at the start of the line. A line matching no phase
                    // keeps the previous value.
                    var phase = line.IndexOf("Compressing objects:", StringComparison.Ordinal) >= 0 ? 0
                        : line.StartsWith("Receiving objects:", StringComparison.Ordinal) ? 1
                        : line.StartsWith("Resolving deltas:", StringComparison.Ordinal) ? 2
                        : -1;
                    var match = percentRegex.Match(line);
                    if (phase >= 0 && match.Success)
                    {
                        var percent = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        // Max keeps the bar from moving back and Min caps it at 100. For example,
                        // with 10, "Resolving deltas: 100%" gives 10 + 2 × 30 + 30 = 100.
                        current = Math.Min(100, Math.Max(current, firstSegment + phase * normalSegment + percent * normalSegment / 100));
                    }
                    return new ProgressResult(current, line);
                });

                // Reports 0 before any output, then merges the line values with the process's own
                // values. Each value the process emits is reported as 100 with progressText.
                return Observable.Return(new ProgressResult(0, progressText))
                    .Concat(Observable.Merge(lines, process.Select(_ => new ProgressResult(100, progressText))))
                    .TryReparseProcessException();
            });
        }
    }
}

/*
 * Runs git-lfs as a child process for each file that LibGit2Sharp filters, streaming the file into
 * its standard input and its standard output back. SmudgePointerFile offers the smudge step
 * directly and returns the content in memory. Both paths meet in RunGitLfs, which uses the git
 * executable that the portable Git manager reports. A non-zero exit becomes a ProcessException.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using GitHub.PortableGit.Helpers;
using LibGit2Sharp;
using NLog;

namespace GitHub.IO
{
    /// <summary>
    /// The "lfs" filter of .gitattributes for LibGit2Sharp's own checkouts and commits: it hands
    /// each file to git-lfs (clean: content to pointer, smudge: pointer to content), as git does.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitLfsFilter : Filter
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IPortableGitManager portableGitManager;

        /// <summary>
        /// Registers the filter under the name "lfs", applied to files whose attribute is
        /// filter=lfs.
        /// </summary>
        [ImportingConstructor]
        public GitLfsFilter(IPortableGitManager portableGitManager)
            : base("lfs", new[] { new FilterAttributeEntry("lfs") })
        {
            this.portableGitManager = portableGitManager;
        }

        /// <summary>
        /// The content that a Git LFS pointer file (as stored in a commit) stands for.
        /// </summary>
        public Stream SmudgePointerFile(string relativePath, string repositoryPath, Stream pointerFile)
        {
            var content = new MemoryStream();
            RunGitLfs("smudge", relativePath, repositoryPath, pointerFile, content);
            // Rewound so the caller reads from the start; the whole smudged file is held in
            // memory.
            content.Position = 0;
            return content;
        }

        protected override void Clean(string path, string root, Stream input, Stream output)
        {
            RunGitLfs("clean", path, root, input, output);
        }

        protected override void Smudge(string path, string root, Stream input, Stream output)
        {
            RunGitLfs("smudge", path, root, input, output);
        }

        void RunGitLfs(string command, string path, string workingDirectory, Stream input, Stream output)
        {
            // The quoted path after "--" stays one argument even with spaces, and is not read as
            // an option. The working directory is the repository root that LibGit2Sharp passes in.
            var startInfo = new ProcessStartInfo(portableGitManager.GitExecutablePath,
                string.Format(CultureInfo.InvariantCulture, "lfs {0} -- \"{1}\"", command, path))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory
            };

            using (var process = Process.Start(startInfo))
            {
                // Standard error is drained from the start, so a child writing many errors cannot
                // stall on a full pipe while this thread copies standard output.
                var error = process.StandardError.ReadToEndAsync();
                // Input is written on another task while this thread reads output. Doing both on
                // one thread could deadlock once both pipes fill. Closing standard input tells
                // git-lfs that the input has ended.
                var write = Task.Run(() =>
                {
                    input.CopyTo(process.StandardInput.BaseStream);
                    process.StandardInput.Close();
                });
                process.StandardOutput.BaseStream.CopyTo(output);
                // Wait rethrows a failure of the input copy, wrapped in an AggregateException.
                write.Wait();
                process.WaitForExit();
                // On failure the output stream may already hold part of the result. The error text
                // goes both to the log and into the exception.
                if (process.ExitCode != 0)
                {
                    log.Warn(CultureInfo.InvariantCulture, "git lfs {0} of '{1}' failed: {2}", command, path, error.Result);
                    throw new ProcessException(string.Format(CultureInfo.InvariantCulture, "git lfs {0} failed with exit code {1}: {2}", command, process.ExitCode, error.Result.Trim()), process.ExitCode, error.Result);
                }
            }
        }
    }
}

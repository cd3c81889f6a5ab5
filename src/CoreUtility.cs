using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;

namespace GitHub
{
    public static class CoreUtility
    {
        static readonly byte[] utf8Bom = { 0xEF, 0xBB, 0xBF };

        /// <summary>
        /// Runs the checks in <paramref name="action"/>: null when they pass, otherwise an
        /// observable that fails with the exception they threw.
        /// </summary>
        public static IObservable<T> Try<T>(Action action)
        {
            try
            {
                action();
                return null;
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        public static bool WasFileWrittenWithBom(string path)
        {
            var start = new byte[utf8Bom.Length];
            using (var stream = File.OpenRead(path))
            {
                var read = stream.Read(start, 0, start.Length);
                return read == start.Length && start.SequenceEqual(utf8Bom);
            }
        }

        /// <summary>
        /// Counts the text files of a working directory by their line endings, to guess which
        /// ending the repository uses. The .git folder is never read.
        /// </summary>
        public static HeuristicTreeInformation GetRepositoryInformation(string workingDirectory, bool recursive, bool skipBinaryFiles)
        {
            var info = new HeuristicTreeInformation();
            var files = Directory.EnumerateFiles(workingDirectory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(f => !f.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Contains(".git"));

            foreach (var file in files)
            {
                var content = File.ReadAllBytes(file);
                if (skipBinaryFiles && content.Contains((byte)0))
                    continue;

                var lf = Array.IndexOf(content, (byte)'\n');
                if (lf < 0)
                    continue;

                if (lf > 0 && content[lf - 1] == '\r')
                    info.FilesWithCrLf++;
                else
                    info.FilesWithLf++;
            }

            return info;
        }
    }
}

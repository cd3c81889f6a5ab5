/*
 * Passes text messages between processes through files in a shared folder. Send writes each
 * message under a temporary name and then renames it to a time-ordered .msg file. Listen, run by
 * the receiving process, first deletes files sent before that process started. After that it
 * blocks on the semaphore, and on each release it reads and deletes every waiting .msg file in
 * name order and hands the text to the callback. Listening ends when the semaphore is disposed.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GitHub.IO;
using NLog;

namespace GitHub.Threading
{
    /// <summary>
    /// Messages are files dropped into a folder under the local application data; the semaphore
    /// tells the master that there is something to read.
    /// </summary>
    [Export(typeof(ICrossProcessMessageBus))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CrossProcessMessageBus : ICrossProcessMessageBus
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly string directory;

        [ImportingConstructor]
        public CrossProcessMessageBus(IEnvironment environment)
            : this(environment.LocalGitHubApplicationDataPath.Combine("Messages"))
        {
        }

        public CrossProcessMessageBus(string directory)
        {
            Ensure.ArgumentNotNullOrEmptyString(directory, "directory");
            this.directory = directory;
        }

        public void Send(string message)
        {
            if (message == null)
                return;

            Directory.CreateDirectory(directory);
            // The name starts with the UTC ticks zero-padded to 19 digits, so ordinal name order
            // is send order, and the GUID keeps two messages from the same tick apart; e.g. ticks
            // 42 become "0000000000000000042-" followed by 32 hex digits.
            var name = string.Format(CultureInfo.InvariantCulture, "{0:D19}-{1:N}", DateTime.UtcNow.Ticks, Guid.NewGuid());
            var temp = Path.Combine(directory, name + ".tmp");
            File.WriteAllText(temp, message, Encoding.UTF8);
            // Renamed only when complete, so the master never reads half a message.
            File.Move(temp, Path.Combine(directory, name + ".msg"));
        }

        public void Listen(IAppSemaphore semaphore, Action<string> messageReceived)
        {
            Ensure.ArgumentNotNull(semaphore, "semaphore");
            Ensure.ArgumentNotNull(messageReceived, "messageReceived");

            Directory.CreateDirectory(directory);
            // Messages left from before this process started found no master to read them: they
            // are stale. Those sent since then are waiting for this listener.
            var started = Process.GetCurrentProcess().StartTime.ToUniversalTime().Ticks;
            // SentAt returns 0 for names it cannot parse, so files without a tick prefix are
            // deleted here too, and so are leftover .tmp files, because this listing takes every
            // file.
            foreach (var file in Directory.GetFiles(directory).Where(x => SentAt(x) < started))
                File.Delete(file);

            while (true)
            {
                try
                {
                    semaphore.Wait();
                }
                catch (ObjectDisposedException)
                {
                    // Disposing the semaphore makes Wait throw, and that is what ends the loop.
                    return;
                }

                // An ordinal sort of the padded tick prefix yields the oldest first, and .tmp
                // files still being written are left out.
                foreach (var file in Directory.GetFiles(directory, "*.msg").OrderBy(x => x, StringComparer.Ordinal))
                {
                    string message;
                    try
                    {
                        message = File.ReadAllText(file, Encoding.UTF8);
                        File.Delete(file);
                    }
                    catch (IOException ex)
                    {
                        // A file that cannot be read or deleted is skipped, stays in the folder
                        // and is tried again on the next release.
                        log.Warn(ex, CultureInfo.InvariantCulture, "Could not read the message '{0}'", file);
                        continue;
                    }

                    try
                    {
                        messageReceived(message);
                    }
                    catch (Exception ex)
                    {
                        // A failing callback is logged so it neither stops the loop nor drops the
                        // messages after it.
                        log.Error(ex, CultureInfo.InvariantCulture, "Handling the message '{0}' failed", message);
                    }
                }
            }
        }

        static long SentAt(string file)
        {
            long ticks;
            var name = Path.GetFileName(file);
            // Needs more than 19 characters whose first 19 are digits with no sign or spaces; e.g.
            // "0000000000000000042-ab.msg" gives 42, and "notes.txt" gives 0.
            return name.Length > 19 && long.TryParse(name.Substring(0, 19), NumberStyles.None, CultureInfo.InvariantCulture, out ticks)
                ? ticks
                : 0;
        }
    }
}

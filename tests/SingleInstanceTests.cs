/*
 * Checks single-instance forwarding inside one test process, where three AppInstanceCommunicator
 * objects share one semaphore name and one message folder so they compete like separate launches
 * of the program. The first instance, with nothing to send, becomes master and starts listening.
 * The later ones send their command-line text over the folder-based message bus, and the master's
 * handlers receive it with the prefix removed. The injected process locator records which process
 * id has Show called on it, and Dispose deletes the message folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Threading;
using Xunit;

namespace GitHub.Tests
{
    // Single-instance forwarding: the first instance becomes the master and listens; a later one
    // hands its request to the master (and brings the master's window forward) instead of starting.
    public class SingleInstanceTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in both the folder name and the semaphore name keeps repeated or parallel
        /// runs from sharing a master or reading each other's messages.
        /// </summary>
        readonly string messages = Path.Combine(Path.GetTempPath(), "messages-" + Guid.NewGuid().ToString("N"));
        readonly string semaphoreName = "instance-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // Guarded so Dispose does not throw when no folder exists; the recursive delete also
            // removes any message files left inside.
            if (Directory.Exists(messages))
                Directory.Delete(messages, true);
        }

        [Fact]
        public void ASecondInstanceHandsItsRequestsToTheFirst()
        {
            var shown = new List<int>();
            var clones = new BlockingCollection<string>();
            var opens = new BlockingCollection<string>();
            // Keys are the command-line prefixes. Each handler pushes the text after its prefix
            // into a blocking collection, so the test thread can wait for delivery.
            var handlers = new Dictionary<string, Action<string>>
            {
                { CommandLineHandler.RepositoryToClonePrefix, clones.Add },
                { CommandLineHandler.RepositoryToOpenPrefix, opens.Add },
            };

            using (var first = CreateInstance(shown))
            using (var second = CreateInstance(shown))
            using (var third = CreateInstance(shown))
            {
                // With no message, the first instance takes the semaphore, begins listening and
                // returns false because it sent nothing.
                Assert.False(first.SendMessageOrListenForMessagesIfMasterInstance(null, handlers));
                Assert.True(first.IsMasterInstance);
                Assert.False(second.IsMasterInstance);

                // A non-master instance returns true once its message is handed over. The clone
                // handler then gets the URL with "RepositoryToClone:" removed.
                Assert.True(second.SendMessageOrListenForMessagesIfMasterInstance("RepositoryToClone:https://codehost.example/owner/repo", handlers));
                string received;
                // TryTake waits up to ten seconds because delivery happens on the master's
                // listener, not inside the send call.
                Assert.True(clones.TryTake(out received, TimeSpan.FromSeconds(10)));
                Assert.Equal("https://codehost.example/owner/repo", received);

                Assert.True(third.SendMessageOrListenForMessagesIfMasterInstance("RepositoryToOpen:/home/mona/repo", handlers));
                Assert.True(opens.TryTake(out received, TimeSpan.FromSeconds(10)));
                Assert.Equal("/home/mona/repo", received);
                // Each of the two forwarded requests brought process 1 forward once and never the
                // current process 2, giving [1, 1].
                Assert.Equal(new[] { 1, 1 }, shown);
            }
        }

        /// <summary>
        /// Every instance shares the semaphore name, the message folder and the same shown list, so
        /// the assertions see every Show call.
        /// </summary>
        AppInstanceCommunicator CreateInstance(List<int> shown)
        {
            return new AppInstanceCommunicator(new AppSemaphoreFactory(semaphoreName), new CrossProcessMessageBus(messages), new Processes(shown));
        }

        // The running master is process 1; Show records which process was brought forward.
        class Processes : IProcessLocator
        {
            readonly List<int> shown;

            public Processes(List<int> shown)
            {
                this.shown = shown;
            }

            /// <summary>
            /// Every instance reports itself as id 2 while the list below holds ids 1 and 2. That
            /// leaves 1 as the only other process with the program's name.
            /// </summary>
            public IProcess GetCurrentProcess()
            {
                return new Process(2, shown);
            }

            public IEnumerable<IProcess> GetProcessesByName(string processName)
            {
                return new[] { new Process(1, shown), new Process(2, shown) };
            }

            public IProcess GetProcessById(int processId)
            {
                return new Process(processId, shown);
            }
        }

        class Process : IProcess
        {
            readonly List<int> shown;

            public Process(int id, List<int> shown)
            {
                Id = id;
                this.shown = shown;
            }

            public int Id { get; private set; }

            public string ProcessName
            {
                get { return "GitHub"; }
            }

            public void Show()
            {
                // Appending to the shared list is how the test observes which window was brought
                // forward.
                shown.Add(Id);
            }
        }
    }
}

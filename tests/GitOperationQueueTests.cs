using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Helpers;
using Xunit;

namespace GitHub.Tests
{
    // Git work on one repository (checkout, commit, branch, fetch/pull/push) goes
    // through the keyed queue: one repository's operations run one after another, other
    // repositories' operations do not wait, and a failure does not block what was queued after it.
    public class GitOperationQueueTests
    {
        [Fact]
        public void OneRepositorysOperationsRunInTurnOthersRunAtOnceAndAFailureDoesNotBlock()
        {
            var queue = new KeyedOperationQueue();
            var started = new List<string>();
            var fetch = new Subject<string>();

            var fetchResult = queue.EnqueueObservableOperation("repo-a", () => { started.Add("a: fetch"); return fetch; });
            var checkoutResult = queue.EnqueueObservableOperation("repo-a", () => { started.Add("a: checkout"); return Observable.Return("checked out"); });
            queue.EnqueueObservableOperation("repo-b", () => { started.Add("b: fetch"); return Observable.Return("fetched"); });

            Assert.Equal(new[] { "a: fetch", "b: fetch" }, started);

            fetch.OnNext("50%");
            Assert.Equal(2, started.Count);

            fetch.OnError(new InvalidOperationException("fetch failed"));
            Assert.Equal(new[] { "a: fetch", "b: fetch", "a: checkout" }, started);
            Assert.Equal("checked out", checkoutResult.Wait());
            Assert.Equal(new[] { "50%" }, fetchResult.Catch(Observable.Empty<string>()).ToList().Wait());

            Assert.Equal(42, queue.EnqueueOperation("repo-a", () => 42).Wait());
        }
    }
}

using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using Xunit;

namespace GitHub.Tests
{
    // Multi-step jobs (saving the repository settings tabs in F16, checkout then refresh in F7,
    // delete local then remote branch in F9) chain their steps: a step starts once, after the one
    // before it has completed (also when that produced nothing); a failure skips the remaining steps
    // and reaches the caller, and only a non-critical failure may be replaced by a fallback.
    public class ChainedStepsTests
    {
        [Fact]
        public void AStepStartsOnceAfterThePreviousCompletesAndAFailureSkipsTheRest()
        {
            var firstStep = new Subject<int>();
            var secondStepRuns = 0;
            var results = firstStep
                .ContinueAfter(() => { secondStepRuns++; return Observable.Return("saved"); })
                .Replay();
            results.Connect();

            firstStep.OnNext(1);
            firstStep.OnNext(2);
            Assert.Equal(0, secondStepRuns);
            firstStep.OnCompleted();
            Assert.Equal(1, secondStepRuns);
            Assert.Equal(new[] { "saved" }, results.ToList().Wait());

            Assert.Equal(new[] { Unit.Default }, Observable.Empty<int>().AsCompletion().ToList().Wait());
            Assert.Equal(new[] { Unit.Default }, new[] { 1, 2, 3 }.ToObservable().AsCompletion().ToList().Wait());

            var skipped = true;
            var failed = Observable.Throw<Unit>(new IOException("index.lock exists"))
                .ContinueAfter(() => { skipped = false; return Observable.Return(Unit.Default); });
            Assert.Throws<IOException>(() => failed.Wait());
            Assert.True(skipped);

            Assert.Equal("fallback", Observable.Throw<string>(new IOException()).CatchNonCritical(Observable.Return("fallback")).Wait());
            Assert.Throws<OutOfMemoryException>(() =>
                Observable.Throw<string>(new OutOfMemoryException()).CatchNonCritical(Observable.Return("fallback")).Wait());
        }
    }
}

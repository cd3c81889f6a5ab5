/*
 * Checks how exceptions become user-facing error dialogs through ReactiveUI's UserError. A
 * registered handler captures each raised error and answers it. The test checks the heading built
 * from the error type and its argument, the cause chosen from the exception's message, and that
 * the handler's answer reaches the caller's subscription.
 */
using System;
using System.IO;
using GitHub.Extensions;
using ReactiveUI.Xaml;
using Xunit;

namespace GitHub.Tests
{
    // Error / message dialogs: a failure is shown with its error type's heading, filled with the
    // caller's arguments, and the best cause for the exception; the handler's answer comes back to the caller.
    public class UserErrorTests
    {
        [Fact]
        public void AFailureIsRaisedWithItsTypesHeadingAndTheCauseThatFitsTheException()
        {
            UserError shown = null;
            // Disposing the registration removes the handler when the block ends, so it stops
            // catching errors raised afterwards.
            using (UserError.RegisterHandler(error =>
            {
                shown = error;
                return System.Reactive.Linq.Observable.Return(RecoveryOptionResult.RetryOperation);
            }))
            {
                RecoveryOptionResult? answer = null;
                // ShowUserErrorMessage returns an observable of the handler's answer, which the
                // subscription stores in answer.
                new IOException("disk full").ShowUserErrorMessage(ErrorType.DiscardFileChangesFailed, "a.txt")
                    .Subscribe(x => answer = x);

                Assert.Equal("Could not discard changes to a.txt", shown.ErrorMessage);
                Assert.Equal("The file may be open in another program. Close it and try again.", shown.ErrorCauseOrResolution);
                Assert.Equal(RecoveryOptionResult.RetryOperation, answer);

                // Example: this is the same IOException type, but a sharing-violation message
                // selects a different cause text from the one "disk full" got.
                new IOException("The process cannot access the file because it is being used by another process.")
                    .ShowUserErrorMessage(ErrorType.ResetToCommitFailed, "abc1234");
                Assert.Equal("Could not reset to commit abc1234", shown.ErrorMessage);
                Assert.Equal("Another program is using the file. Close it and try again.", shown.ErrorCauseOrResolution);

                // Raised without any exception, so the error carries no inner exception.
                StandardUserErrors.ShowUserErrorMessage(ErrorType.CannotDropFolder);
                Assert.Equal("Could not add the dropped folder", shown.ErrorMessage);
                Assert.Null(shown.InnerException);
            }
        }
    }
}

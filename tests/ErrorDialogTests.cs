using System;
using System.Reactive.Linq;
using GitHub.ViewModels;
using ReactiveUI.Xaml;
using Xunit;

namespace GitHub.Tests
{
    // Error / message dialogs (job D): the SSH error dialog shows a user error until one of its options answers.
    public class ErrorDialogTests
    {
        [Fact]
        public void ShowsTheErrorUntilARecoveryOptionAnswers()
        {
            var dialog = new ErrorDialogViewModel();
            var retry = new RecoveryCommand("Retry", _ => RecoveryOptionResult.RetryOperation);
            var error = new UserError("Push failed", recoveryOptions: new[] { retry },
                innerException: new Exception("Permission denied (publickey)."));
            RecoveryOptionResult? answer = null;

            dialog.Show.ExecuteAsync(error).Subscribe(x => answer = x);

            Assert.True(dialog.IsShowing);
            Assert.Equal("Permission denied (publickey).", dialog.ErrorMessage);
            retry.Execute(null);
            Assert.Equal(RecoveryOptionResult.RetryOperation, answer);
            Assert.False(dialog.IsShowing);
        }

        [Fact]
        public void ShowingSomethingOtherThanAUserErrorFails()
        {
            var dialog = new ErrorDialogViewModel();
            Exception thrown = null;
            dialog.Show.ThrownExceptions.Subscribe(x => thrown = x);

            dialog.Show.Execute("not an error");

            Assert.IsType<InvalidOperationException>(thrown);
            Assert.False(dialog.IsShowing);
        }
    }
}

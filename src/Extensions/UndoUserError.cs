using System;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    /// <summary>
    /// Tells the user that something was just done (a commit, a discard, an ignore) and offers to
    /// take it back. Undo answers RetryOperation, which the thrower takes as "undo it"; OK answers
    /// CancelOperation and leaves the change as it is.
    /// </summary>
    public class UndoUserError : UserError
    {
        public UndoUserError(string errorMessage)
            : base(errorMessage)
        {
            DoUndo = new RecoveryCommand("Undo", _ => RecoveryOptionResult.RetryOperation);
            Ok = new RecoveryCommand("OK", _ => RecoveryOptionResult.CancelOperation);
            RecoveryOptions.Add(DoUndo);
            RecoveryOptions.Add(Ok);
        }

        public RecoveryCommand DoUndo { get; private set; }

        public RecoveryCommand Ok { get; private set; }

        public IObservable<RecoveryOptionResult> Throw()
        {
            return Throw(this);
        }
    }
}

/*
 * Shows a diff that could not be produced: it exposes the model's error message and a command that
 * opens the support page through the browser service.
 */
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Extensions;


namespace GitHub.ViewModels
{
    public class ErrorDiffViewModel : DiffViewModel<IFileDiff>, IErrorDiffViewModel
    {
        public ReactiveCommand<Unit> ContactGitHubSupport { get; private set; }
        public string ErrorMessage { get; private set; }

        public ErrorDiffViewModel(IErrorFileDiff model, IBrowser browser) : base(model)
        {
            // Read once at construction; later model changes are not reflected.
            ErrorMessage = model.ErrorMessage;

            // The command opens the page and then emits a single Unit, so each execution completes
            // at once.
            ContactGitHubSupport = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                browser.OpenContactSupportUrl();
                return Observable.Return(Unit.Default);
            });
        }
    }
}

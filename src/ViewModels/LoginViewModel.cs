/*
 * A modal login screen that wraps a login control view model. It closes through Cancel when the
 * control's cancel command fires. It closes through OnLogInSucceeded on each successful
 * authentication result. It resets the control every time it is activated.
 */
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using Caliburn.Micro;
using GitHub.Helpers;
using ReactiveUI;
using System;

namespace GitHub.ViewModels
{
    [Export(typeof(LoginViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginViewModel : ReactiveModalScreen, ILoginViewModel
    {
        [ImportingConstructor]
        public LoginViewModel(IServiceProvider serviceProvider, ILoginControlViewModel loginControlViewModel) : base(serviceProvider)
        {
            Ensure.ArgumentNotNull(loginControlViewModel, "loginControlViewModel");

            LoginControlViewModel = loginControlViewModel;
            LoginControlViewModel.CancelCommand.Subscribe(_ => Cancel());
            LoginControlViewModel.AuthenticationResults
                .Where(r => r.IsSuccess())
                .Subscribe(_ => OnLogInSucceeded());
        }

        public ILoginControlViewModel LoginControlViewModel { get; private set; }

        protected override void OnActivate()
        {
            // Reset returns an observable; it is subscribed with no handler, so any values it
            // yields are ignored.
            LoginControlViewModel.Reset()
                .Subscribe();
        }

        /// <summary>
        /// Virtual, so a subclass can change what happens after login; by default it closes the
        /// screen with a result of true.
        /// </summary>
        protected virtual void OnLogInSucceeded()
        {
            TryClose(true);
        }
    }
}

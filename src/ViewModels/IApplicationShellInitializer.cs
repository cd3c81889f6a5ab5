/*
 * Sets up post-login handling for the application shell.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using Caliburn.Micro;
using GitHub.Primitives;
using GitHub.Services;
using ReactiveUI;
using System.Reactive;
using System.Windows;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.UI;

namespace GitHub.ViewModels
{
    public interface IApplicationShellInitializer
    {
        /// <summary>
        /// Receives gitExtractedEnsurer as a function that returns an observable rather than as the
        /// observable itself, so that work is created only when the function is called.
        /// </summary>
        void SetupPostLoginHandler(
            Func<IObservable<Unit>> gitExtractedEnsurer
        );
    }
}

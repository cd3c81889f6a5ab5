/*
 * Sample login button model whose constructor fixes the label to "log in" and marks the user as
 * logged in. ShowLoginCommand is never assigned and stays null, so a bound button gets no command.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Security;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using Octokit;
using ReactiveUI;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]

    public class ShowLoginButtonModelDesigner : IShowLoginButtonModel 
    {
        public ShowLoginButtonModelDesigner ()
        {
            Text = "log in";
            IsLoggedIn = true;
        }

        public string Text { get; private set; }

        public ReactiveCommand<object> ShowLoginCommand { get; set; }

        public bool IsLoggedIn { get; private set; }
    }
}

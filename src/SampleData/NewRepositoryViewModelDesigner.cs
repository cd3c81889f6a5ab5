/*
 * Sample new-repository form with fixed name, description and flags, and two selectable accounts.
 * The base receives a new app context, which is not disposed.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GitHub.Extensions;
using GitHub.ViewModels;
using GitHub.Models;

namespace GitHub.SampleData
{
    public class NewRepositoryViewModelDesigner : NewRepositoryViewModel
    {
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification="No need to dispose the cache in design mode")]
        public NewRepositoryViewModelDesigner() : base(new AppContextDesigner())
        {
            Description = "A new project";
            RepositoryName = "test";
            PushToGitHub = true;
            KeepPrivate = true;
            Accounts = new SelectableCollectionView<IAccount>(new List<IAccount>
            {
                new AccountDesigner("jdoe"), 
                new AccountDesigner("github") { ImageSource = "/GitHub;component/Images/default_user_avatar.png" }
            });
        }
    }
}

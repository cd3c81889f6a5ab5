/*
 * Builds a fixed account group for previewing the account and repository lists, with everything
 * set up once in the constructor. Four sample repositories feed FilteredRepos, and the first of
 * them becomes the selected repository of RepoGroup. Two accounts go into Items, with the github
 * account marked selected and assigned to SelectedItem. Filtering, local selection and lookup
 * calls change nothing, and IsLocalSelected and IsListFiltered stay false.
 */
using System.Collections.Generic;
using GitHub.Models;
using ReactiveUI;
using System.Linq;
using GitHub.Extensions;

namespace GitHub.SampleData
{
    public class AccountGroupDesigner : IAccountGroup
    {
        public AccountGroupDesigner()
        {
            FilterText = "FILTER REPOSITORIES";
            // The local-only collection holds a single account flagged IsLocalItem, apart from the
            // two real accounts added to Items below.
            LocalOnlyCollection = new SelectionCollectionHelper<IAccount>();
            LocalOnlyCollection.Items.Add(new AccountDesigner("repositories") { IsLocalItem = true });

            List<IRepositoryModel> repos = new List<IRepositoryModel>
            {
                new RepositoryModelDesigner("Windows", "github")
                {
                    IsSelected = true,
                },

                new RepositoryModelDesigner("NugetGallery", "nuget"),
                new RepositoryModelDesigner("localonly") { HasLocal = true },
                new RepositoryModelDesigner("missingRepo") { IsLostOnDisk = true },
            };

            // The source list is local and never changed afterwards, so the derived collection
            // simply exposes these four models in order, with the Windows repository first.
            FilteredRepos = repos.CreateDerivedCollection(x => x);
            Items = new ReactiveUI.ReactiveCollection<IAccount>();

            Items.Add(new AccountDesigner("sample-user") { IsUserAccount = true, ImageSource = new AvatarProviderDesigner().DefaultUserBitmapImage });
            var github = new AccountDesigner("github") { IsSelected = true };
            Items.Add(github);
            SelectedItem = github;
            // FilteredRepos.First() is the Windows repository, which is also the one flagged
            // IsSelected above, so the group and the list agree on the selection.
            RepoGroup = new RepositoryGroupDesigner(FilteredRepos.First());
        }

        public bool IsLocalSelected { get; private set; }
        public SelectionCollectionHelper<IAccount> LocalOnlyCollection { get; set; }
        public string FilterText { get; set; }
        public ReactiveDerivedCollection<IRepositoryModel> FilteredRepos { get; private set; }
        public bool IsListFiltered { get; private set; }
        public IRepositoryGroup RepoGroup { get; set; }

        public ReactiveCollection<IAccount> Items { get; private set; }
        public IAccount SelectedItem { get; set; }

        public void SelectLocalRepositories()
        {
        }

        public void ReFilterRepos()
        {
        }

        /// <summary>
        /// This lookup always returns null, whatever name and owner are given, so callers must
        /// handle a missing repository.
        /// </summary>
        public IRepositoryModel FindRepositoryByNameAndOwner(string repositoryName, string ownerName)
        {
            return null;
        }
    }
}

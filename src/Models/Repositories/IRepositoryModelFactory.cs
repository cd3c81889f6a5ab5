/*
 * Creates repository models from one of three sources: a local .git and working directory,
 * asynchronously; a clone URL; or a hosted GitHub repository and its host.
 */
using System;
using System.Reactive;
using GitHub.Api;
using Octokit;
using GitHub.Primitives;
using LibGit2Sharp;

namespace GitHub.Models.Repositories
{
    public interface IRepositoryModelFactory
    {
        IObservable<IRepositoryModel> GetLocalRepository(string gitDirectory, string workingDirectory);
        IRepositoryModel CreateInstance(UriString cloneUrl);
        IRepositoryModel CreateInstance(GitHubRepository hostedRepository, IRepositoryHost repositoryHost);
    }
}

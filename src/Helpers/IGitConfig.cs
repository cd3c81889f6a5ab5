/*
 * Declares reading a name and email pair, as a string tuple, from either an Octokit User or an
 * IAccount, and saving such a pair.
 */
using System;
using System.Reactive;
using GitHub.Api;
using GitHub.Models;
using GitHub.Primitives;
using Octokit;

namespace GitHub.Helpers
{
    public interface IGitConfig
    {
        IObservable<Tuple<string, string>> GetNameAndEmail(User user);
        IObservable<Tuple<string, string>> GetNameAndEmail(IAccount account);
        IObservable<Unit> SaveNameAndEmail(string name, string email);
    }
}

/*
 * Converts LibGit2Sharp branches and heads into OldBranchModel objects bound to a repository view
 * model. Single-branch conversion sets the name, canonical name, head flag and the remote the
 * branch maps to, while the Head overloads turn a null head into null and a detached head into a
 * model named after its commit. ToBranchModels builds a whole list: local branches first, each
 * linked to a remote counterpart when one is found, then models for remote branches that no local
 * branch claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Services;
using GitHub.ViewModels;
using LibGit2Sharp;

namespace GitHub.Helpers
{
    public static class GitToViewModelExtensions
    {
        /// <summary>
        /// Passes false for isKnownToBeHead, so IsHead comes only from the branch's own
        /// IsCurrentRepositoryHead.
        /// </summary>
        public static OldBranchModel ToBranchModel(this Branch branch, IRepositoryViewModel repo)
        {
            Ensure.ArgumentNotNull(branch, "branch");

            return ToBranchModel(branch, repo, false);
        }

        public static OldBranchModel ToBranchModel(this Head head, IRepositoryViewModel repositoryViewModel)
        {
            if (head == null)
            {
                return null;
            }
            
            // A detached head has no branch to describe, so it gets a model keyed by the commit it
            // points at instead.
            if (head.IsDetachedHead)
            {
                return ToDetachedHeadModel(head, repositoryViewModel);
            }

            return ToBranchModel(head, repositoryViewModel, true);
        }

        public static OldBranchModel ToBranchModel(this Head head, IRepositoryViewModel repositoryViewModel, bool isKnownToBeHead)
        {
            Ensure.ArgumentNotNull(head, "head");
            Ensure.ArgumentNotNull(repositoryViewModel, "repo");

            var branch = head.HeadBranch;
            return ToBranchModel(branch, repositoryViewModel, isKnownToBeHead);
        }

        public static OldBranchModel ToBranchModel(this Branch branch, IRepositoryViewModel repositoryViewModel, bool isKnownToBeHead)
        {
            Ensure.ArgumentNotNull(branch, "branch");
            Ensure.ArgumentNotNull(repositoryViewModel, "repo");

            string remoteName = null;

            // A remote name is copied from the repository's current branch only when it is this
            // same branch; a tracked branch found further down replaces it.
            var selectedBranch = repositoryViewModel.Branches.CurrentBranch;
            if (selectedBranch != null && selectedBranch.CanonicalName == branch.CanonicalName)
                remoteName = selectedBranch.RemoteCanonicalName;

            var ret = new OldBranchModel(repositoryViewModel)
            {
                Name = branch.FriendlyName,
                CanonicalName = branch.CanonicalName,
                RemoteCanonicalName = remoteName,
                IsHead = isKnownToBeHead || branch.IsCurrentRepositoryHead,
                HasLocal = true
            };

            if (branch.HasRemote())
                ret.RemoteCanonicalName = branch.TrackedBranch.CanonicalName;

            return ret;
        }

        public static IReadOnlyList<OldBranchModel> ToBranchModels(this IEnumerable<Branch> branches, IRepositoryViewModel repo)
        {
            Ensure.ArgumentNotNull(branches, "branches");
            Ensure.ArgumentNotNull(repo, "repo");

            // Materialized once because the sequence is scanned repeatedly: once for locals, once
            // per unpublished local to find its remote, and once more for remote-only branches.
            var branchesArray = branches.ToArray();
            var ret = new List<OldBranchModel>();
            // Remote canonical names already represented by a local model; remote branches listed
            // here are not added again as separate entries.
            var alreadyAdded = new List<string>();

            foreach (var branch in branchesArray.Where(x => !x.IsRemote))
            {
                var localModel = ToBranchModel(branch, repo);
                ret.Add(localModel);
                if (localModel.IsPublished)
                {
                    alreadyAdded.Add(localModel.RemoteCanonicalName);
                }
                else
                {
                    // An unpublished local branch "feature" is paired with a remote branch whose
                    // friendly name is "origin/feature", and that remote's canonical name is
                    // recorded so it is not listed twice.
                    var branchName = branch.FriendlyName;
                    var remoteBranch = branchesArray.Where(x => x.IsRemote).OnlyOrDefault(x => x.FriendlyName == "origin/" + branchName);
                    if (remoteBranch != null)
                    {
                        localModel.RemoteCanonicalName = remoteBranch.CanonicalName;
                        alreadyAdded.Add(localModel.RemoteCanonicalName);
                    }
                }
            }

            // Each remaining remote branch becomes a model named as if it were local, with every
            // "origin/" removed from its name: "origin/fix" gives Name "fix" and CanonicalName
            // "refs/heads/fix", while "upstream/fix" keeps its prefix and gives
            // "refs/heads/upstream/fix". HasLocal is not set on these models, and "origin/HEAD" is
            // skipped.
            var remoteModels = branchesArray
                .Where(x => x.IsRemote && !alreadyAdded.Contains(x.CanonicalName))
                .Where(branch => branch.FriendlyName != "origin/HEAD")
                // cleanup name
                .Select(branch => new
                {
                    branch,
                    name = branch.FriendlyName.Replace("origin/", "")
                })
                .Select(a => new OldBranchModel(repo)
                {
                    Name = a.name,
                    CanonicalName = "refs/heads/" + a.name,
                    RemoteCanonicalName = a.branch.CanonicalName,
                    IsHead = a.branch.IsCurrentRepositoryHead
                });

            ret.AddRange(remoteModels);

            return ret;
        }

        public static OldBranchModel ToDetachedHeadModel(this Head head, IRepositoryViewModel repo)
        {
            Ensure.ArgumentNotNull(head, "head");
            Ensure.ArgumentNotNull(head.HeadBranch, "head.HeadBranch");
            Ensure.ArgumentNotNull(repo, "repo");

            // The head reference's target identifier is cast to Sha, which supplies both the short
            // form shown in the name and the value used as CanonicalName.
            var sha = (Sha) head.HeadBranch.Reference.TargetIdentifier;

            return new OldBranchModel(repo)
            {
                Name = "DETACHED HEAD: " + sha.ShortSha,
                CanonicalName = sha,
                IsHead = true,
                HasLocal = true,
                IsDetachedHead = true,
            };
        }
    }
}

/*
 * An immutable record of one file changed in a commit, holding its repository, commit identity,
 * path, change type and previous path. The display name is worked out once in the constructor.
 */
using System;
using System.IO;
using GitHub.Extensions;
using NLog;
using Octokit;
using GitHub.Helpers;

namespace GitHub.Models
{
    public class CommittedFile
    {
        readonly ICommitIdentity commit;
        readonly string relativeFilePath;
        readonly string changeType;
        readonly string oldRelativePath;
        readonly string name;

        /// <summary>
        /// Repository, commit and a non-empty relativeFilePath are required; changeType and
        /// oldRelativePath are stored as given without checks.
        /// </summary>
        public CommittedFile(IRepositoryModel repository, ICommitIdentity commit, string relativeFilePath, string changeType, string oldRelativePath)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(commit, "commit");
            Ensure.ArgumentNotNullOrEmptyString(relativeFilePath, "relativeFilePath");

            Repository = repository;
            this.commit = commit;
            this.relativeFilePath = relativeFilePath;
            this.changeType = changeType;
            this.oldRelativePath = oldRelativePath;
            // Path.GetFileName throws ArgumentException for paths with characters it rejects. In
            // that case the name is parsed from the normalized path, and a marker is appended so
            // the display shows the path was illegal.
            try
            {
                name = Path.GetFileName(relativeFilePath);
            }
            catch(ArgumentException)
            {
                name = relativeFilePath.NormalizePath().ParseFileName() + "***Illegal characters in path!***";
            }
        }

        public ICommitIdentity CommitIdentity
        {
            get { return commit; }
        }

        public string Name
        {
            get { return name; }
        }

        public string RelativeFilePath
        {
            get { return relativeFilePath; }
        }

        public string ChangeType
        {
            get { return changeType; }
        }

        public string OldRelativePath
        {
            get { return oldRelativePath; }
        }

        public IRepositoryModel Repository { get; private set; }
    }
}

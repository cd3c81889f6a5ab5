/*
 * Serializable record of a repository known to the app, holding its remote URLs, flags, local
 * paths and owner, together with a cache key for looking it up. GetCacheKey prefers the numeric Id
 * and otherwise uses the local .git path. The debugger display also calls GetCacheKey.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using GitHub.Primitives;

namespace GitHub.Models
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    [DataContract(Name = "CachedRepository")]
    public class CachedRepository
    {
        /// <summary>
        /// DataContractSerializer does not run constructors, so this initialization applies only to
        /// instances created in code. A deserialized instance gets whatever list the data holds.
        /// </summary>
        public CachedRepository()
        {
            AdditionalClones = new List<string>();
        }

        [DataMember]
        public List<string> AdditionalClones { get; private set; }

        [DataMember]
        public UriString CloneUrl { get; set; }

        [DataMember]
        public UriString HttpsUrl { get; set; }

        [DataMember]
        public UriString SshUrl { get; set; }

        [DataMember]
        public UriString UpstreamCloneUrl { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool HasDeployedGitIgnore { get; set; }

		[DataMember]
		public Uri HostUri { get; set; }

        [DataMember]
        public int? Id { get; set; }

        [DataMember]
        public bool IsCollaborator { get; set; }

        [DataMember]
        public bool IsLostOnDisk { get; set; }

        [DataMember]
        public bool IsPrivate { get; set; }

        [DataMember]
        public bool IsFork { get; set; }

        [DataMember]
        public bool? IsTutorial { get; set; }

        [DataMember]
        public string LocalDotGitPath { get; set; }

        [DataMember]
        public string LocalWorkingDirectory { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Owner { get; set; }

        [DataMember]
        public int? OwnerId { get; set; }

        [DataMember]
        public string DefaultBranch { get; set; }

        [DataMember]
        public string UpstreamDefaultBranch { get; set; }

        [DataMember]
        public List<PullRequestModel> OpenPullRequests { get; set; }

        [DataMember]
        public string ApiUrl { get; set; }

        /// <summary>
        /// For example, Id 42 gives "42", even when a local path is also set. With no Id, a
        /// non-empty LocalDotGitPath is used. With neither, it throws.
        /// </summary>
        public string GetCacheKey()
        {
            if (Id.HasValue)
            {
                return Id.ToString();
            }

            if (!String.IsNullOrEmpty(LocalDotGitPath))
            {
                return LocalDotGitPath;
            }

            throw new InvalidOperationException("A cached repository must have either an ID or a local Git path.");
        }

        /// <summary>
        /// Calls GetCacheKey, so the debugger shows an exception here for a repository that has
        /// neither an Id nor a local Git path.
        /// </summary>
        internal string DebuggerDisplay
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Name: {0}, Owner: {1}, CacheKey: {2}", Name, Owner, GetCacheKey()); }
        }
    }
}

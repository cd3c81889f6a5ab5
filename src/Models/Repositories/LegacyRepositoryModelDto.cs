/*
 * Serializable record of a tracked repository as stored in the cache: web and clone URLs, upstream
 * clone URL, local .git and working directory paths, name, owner, description, several flags and a
 * list of additional clone strings. Only members marked DataMember are written and read by the
 * serializer. The class is abstract, so only derived types are instantiated.
 */
namespace GitHub.Models.Repositories
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using GitHub.Primitives;

    [DataContract]
    public abstract class LegacyRepositoryModelDto
    {
        protected LegacyRepositoryModelDto()
        {
            // Starts with an empty list so that an instance built through this constructor never
            // has a null AdditionalClones.
            AdditionalClones = new List<string>();
        }

        [DataMember]
        public Uri WebPageUrl { get; set; }
        [DataMember]
        public UriString CloneUrl { get; set; }
        [DataMember]
        public UriString UpstreamCloneUrl { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string LocalDotGitPath { get; set; }
        [DataMember]
        public string LocalWorkingDirectory { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsCollaborator { get; set; }
        [DataMember]
        public bool IsLostOnDisk { get; set; }
        [DataMember]
        public bool IsPrivate { get; set; }
        [DataMember]
        public string Owner { get; set; }
        [DataMember]
        public bool HasDeployedGitIgnore { get; set; }

        /// <summary>
        /// Has a public setter so that cached values can be assigned back when they are read.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "This is just used to retrieve cached data")]
        public List<string> AdditionalClones { get; set; }
    }
}

/*
 * Repository data contract that adds a serialized numeric Id and HostUri to the inherited
 * repository fields.
 */
using System;
using System.Runtime.Serialization;

namespace GitHub.Models
{
    [DataContract(Name = "Repository")]
    public class GitHubRepositoryModel : GitHub.Models.Repositories.LegacyRepositoryModelDto
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public Uri HostUri { get; set; }
    }
}

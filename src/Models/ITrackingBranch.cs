/*
 * Remote-tracking branch details: names, remote name and tip SHA.
 */
namespace GitHub.Models
{
    public interface ITrackingBranch
    {
        string CanonicalName { get; }
        Sha TipSha { get; }
        string RemoteName { get; }
        string ShortName { get; }
    }
}

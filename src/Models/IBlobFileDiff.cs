using System.Diagnostics.CodeAnalysis;

namespace GitHub.Models
{
    /// <summary>
    /// A change of a binary file that is no image, so only that it changed can be shown.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IBlobFileDiff : IFileDiff
    {
    }
}

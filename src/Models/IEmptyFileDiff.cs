using System.Diagnostics.CodeAnalysis;

namespace GitHub.Models
{
    /// <summary>
    /// A change with no lines to show (a new empty file, a mode change).
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IEmptyFileDiff : IFileDiff
    {
    }
}

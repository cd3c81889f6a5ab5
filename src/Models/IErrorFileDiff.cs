/*
 * File diff variant that adds an error message to the shared diff properties.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace GitHub.Models
{
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IErrorFileDiff : IFileDiff
    {
        string ErrorMessage { get; }
    }
}

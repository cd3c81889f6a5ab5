/*
 * Declares a ReactiveUI object carrying a readable and writable IsSelected flag.
 */
using ReactiveUI;

namespace GitHub.Extensions
{
    public interface ISelectable : IReactiveObject
    {
        bool IsSelected { get; set; }
    }
}

/*
 * Shell metadata: display name, order and fallback flag.
 */
namespace GitHub.Shells
{
    public interface IShellMetadata
    {
        string Name { get; }
        int Order { get; }
        bool IsFallBack { get; }
    }
}

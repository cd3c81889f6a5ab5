/*
 * Kinds of item a graph selection can point at.
 */
namespace GitHub.Models
{
    public enum GraphSelectionType
    {
        Branch,
        Commit,
        UncommittedChanges,
    }
}

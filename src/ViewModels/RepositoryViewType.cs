/*
 * Two repository views, Changes and History; the default value is Changes.
 */
namespace GitHub.ViewModels
{
    public enum RepositoryViewType
    {
        Changes,
        History
    }
}

/*
 * Selectable gitignore template with a name, source path and recommendation flag, which can be
 * copied to a target path.
 */
using GitHub.Extensions;

namespace GitHub.Models
{
    public interface IGitIgnoreTemplate : ISelectable
    {
        string Name { get; }
        string FilePath { get; }
        bool CanCopy { get; }
        void CopyTo(string target, bool overwrite);
        bool IsRecommended { get; }
    }
}

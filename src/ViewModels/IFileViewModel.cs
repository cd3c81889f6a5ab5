/*
 * Selectable file entry shared by file view models. It carries change type text and its visibility
 * flag, and a set of path forms: relative, old relative, directory with trailing slash, name,
 * extension and a Windows-style relative path. It also has an exists flag, the owning repository
 * and the current diff view model.
 */
using GitHub.Extensions;
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IFileViewModel : ISelectable
    {
        string ChangeType { get; }
        bool ShowChangeType { get; }

        string RelativePath { get; }
        string OldRelativePath { get; }
        string DirectoryWithTrailingSlash { get; }
        string Name { get; }
        string Extension { get; }
        string RelativePathWindows { get; }

        bool Exists { get; }

        IRepositoryModel Repository { get; }
        IDiffViewModel DiffViewModel { get; }
    }
}

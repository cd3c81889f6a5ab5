/*
 * Represents a file diff shown collapsed. It keeps only the file's current and old relative paths,
 * so the file can still be staged, and it never accepts a new diff model.
 */
using System.Diagnostics.CodeAnalysis;
using GitHub.Models;
using GitHub.RepositoryConnections;

namespace GitHub.ViewModels
{
    public class CollapsedDiffViewModel : IDiffViewModel
    {
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "committed")]
        public CollapsedDiffViewModel(CommittedFile committed)
        {}

        public CollapsedDiffViewModel(UncommittedFile uncommited)
        {
            relativePath = uncommited.RelativeFilePath;
            oldRelativePath = uncommited.OldRelativePath;
        }

        public IStageable GetStageable()
        {
            // Staging uses the stored paths. For an instance built from a committed file, both
            // paths are null.
            return new FileToStage(relativePath, oldRelativePath);
        }

        public bool TryUpdateModel(IFileDiff newModel)
        {
            // Collapsed diffs are never updated
            return false;
        }

        readonly string relativePath;
        readonly string oldRelativePath;
    }
}

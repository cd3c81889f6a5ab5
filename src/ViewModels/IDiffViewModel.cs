using GitHub.Models;
using GitHub.RepositoryConnections;

namespace GitHub.ViewModels
{
    /// <summary>
    /// IDiffViewModel represents a view model that can be attached to an ICommittedFileViewModel or
    /// IUncommittedFileViewModel in order to show the file's changes in the UI.
    /// 
    /// A IDiffViewModel should be view's a IFileDiff model, which represents a real world git diff
    /// and be able to update that model in the case of an external change. A diff may be refreshed
    /// for one of three reasons. Either the source file on disk was updated, which would cause
    /// an IUncommittedFileViewModel to refresh its diff, or the file in the index was edited, again
    /// resulting in the IUncommittedFileViewModel of refreshing its diff. Finally, an IHistoryViewModel
    /// might request a refresh of an ICommittedFileViewModel's diff. 
    ///
    /// IDiffViewModels are expensive and should be thrown away and recreated when possible.
    /// </summary>
    public interface IDiffViewModel
    {
        IStageable GetStageable();
        /// <summary>
        /// A false result means the model was not taken; CreateViewModel on IDiffViewModelFactory
        /// builds a replacement.
        /// </summary>
        bool TryUpdateModel(IFileDiff newModel);
    }
}

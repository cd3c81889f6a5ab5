/*
 * Keeps a selectable list of uncommitted file view models, reports which of them are chosen for
 * commit as stageables, and replaces its contents while keeping the change-tracking setting.
 */
using System.Linq;
using System.Collections.Generic;
using GitHub.Extensions;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Models
{
    public class UncommittedFileCollection : SelectionCollectionHelper<IUncommittedFileViewModel>
    {
        public UncommittedFileCollection()
        {
            // Turns on change tracking so that property changes on items are reported; the
            // constructor that takes files leaves the base setting as it is.
            Items.ChangeTrackingEnabled = true;
        }

        public UncommittedFileCollection(IEnumerable<IUncommittedFileViewModel> files) : base(files)
        {
        }

        public IReadOnlyList<IStageable> GetFilesSelectedForCommit()
        {
            return
                Items
                .Where(x => !x.IncludeInCommit.HasValue || (x.IncludeInCommit.HasValue && x.IncludeInCommit.Value))
                .Select(file => file.GetStageable()).ToList();
        }

        public void SetCollection(IList<IUncommittedFileViewModel> files)
        {
            // Items is replaced by a new list, so the old change-tracking setting is read first
            // and copied over; otherwise the new list would keep its own default.
            var changeTrackingEnabled = Items.ChangeTrackingEnabled;
            Items = new ReactiveList<IUncommittedFileViewModel>(files);
            Items.ChangeTrackingEnabled = changeTrackingEnabled;
        }
    }
}

/*
 * Exposes one shared selection instance through Current. Each read of CurrentRepositoryViewModel
 * creates a new, undisposed repository view model, so two reads never return the same object.
 */
using GitHub.ViewModels;
using GitHub.Extensions;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.SampleData
{
    public class RepositoryViewModelSelectionDesigner : ReactiveObject, IRepositoryViewModelSelection
    {
        static readonly RepositoryViewModelSelectionDesigner current = new RepositoryViewModelSelectionDesigner();
        internal static RepositoryViewModelSelectionDesigner Current { get { return current; } }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public IRepositoryViewModel CurrentRepositoryViewModel { get { return new RepositoryViewModelDesigner(); } }
    }
}

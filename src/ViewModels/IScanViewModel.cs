/*
 * A reactive modal screen whose Scan call takes a storage directory path.
 */
using GitHub.Extensions;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IScanViewModel : IReactiveObject, IModalScreen
    {
        void Scan(string storageDirectory);
    }
}

/*
 * Reactive view model for a repository that cannot be found. It offers browse, clone again and
 * remove commands, a clone-again flag, the settable repository, an options menu and a lost-on-disk
 * flag.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IRepositoryNotFoundViewModel : IReactiveObject
    {
        ReactiveCommand<System.Reactive.Unit> Browse { get;  }
        bool CanCloneAgain { get; }
        ReactiveCommand<IRepositoryModel> CloneAgain { get; }
        ReactiveCommand<object> Remove { get; }
        IRepositoryModel Repository { get; set; }
        OptionsMenu OptionsMenuViewModel { get; }
        bool IsLostOnDisk { get;  }
    }
}

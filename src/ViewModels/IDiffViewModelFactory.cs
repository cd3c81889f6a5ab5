/*
 * Produces observable diff view models for committed or uncommitted files, given the currently
 * shown diff view model. It can also build one straight from an already loaded diff model.
 */
using System;
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IDiffViewModelFactory
    {
        IObservable<IDiffViewModel> CreateOrUpdateViewModel(CommittedFile committedFile,
            IDiffViewModel currentViewModel);

        IObservable<IDiffViewModel> CreateOrUpdateViewModel(UncommittedFile uncommittedFile,
            IDiffViewModel currentViewModel);

        IDiffViewModel CreateViewModel(IFileDiff diffModel);
    }
}

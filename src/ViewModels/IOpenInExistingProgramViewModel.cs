/*
 * Popup for opening a repository in Atom or in a Visual Studio solution. It keeps a reactive list
 * of solutions with a selection, commands to refresh and accept, availability flags and tooltips
 * for each program.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IOpenInExistingProgramViewModel
    {
        IRepositoryModel Repository { get; set; }
        ReactiveCommand<System.Reactive.Unit> OpenInAtomCommand { get; }
        ReactiveCommand<System.Reactive.Unit> OpenDefaultSolutionInVisualStudioCommand { get; }

        bool IsPopupVisible { get; set; }
        bool ShowListSelector { get; }

        ReactiveList<VisualStudioSolution> AvailableSolutions { get;  }
        VisualStudioSolution SelectedSolutionViewModel { get; }
        /// <summary>
        /// Only this selection has a setter; SelectedSolutionViewModel is the read-only one, so a
        /// picker writes here.
        /// </summary>
        VisualStudioSolution SelectedSolutionViewModelImmediate { get; set; }
        ReactiveCommand<System.Reactive.Unit> RefreshSolutions { get; }
        bool CanOpenInVisualStudio { get; }
        bool CanOpenInAtom { get; }
        string VisualStudioTooltip { get; }
        string AtomToolTip { get; }

        ReactiveCommand<System.Reactive.Unit> Accept { get; }
    }
}

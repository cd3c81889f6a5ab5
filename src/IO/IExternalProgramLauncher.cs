/*
 * Checks for Visual Studio and Atom and opens them; opening is returned as an observable.
 */
using System;
using System.Reactive;

namespace GitHub.IO
{
    public interface IExternalProgramLauncher
    {
        bool IsVisualStudioInstalled();
        bool IsAtomInstalled();
        IObservable<Unit> OpenInVisualStudio(string solutionPath);
        IObservable<Unit> OpenInAtom(string directory);
    }
}

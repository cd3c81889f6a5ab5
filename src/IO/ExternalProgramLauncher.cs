using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace GitHub.IO
{
    [Export(typeof(IExternalProgramLauncher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExternalProgramLauncher : IExternalProgramLauncher
    {
        readonly IOperatingSystem operatingSystem;
        readonly IProcessStarter processStarter;

        [ImportingConstructor]
        public ExternalProgramLauncher(IOperatingSystem operatingSystem, IProcessStarter processStarter)
        {
            this.operatingSystem = operatingSystem;
            this.processStarter = processStarter;
        }

        /// <summary>
        /// Visual Studio registers its automation object when it is installed.
        /// </summary>
        public bool IsVisualStudioInstalled()
        {
            return Type.GetTypeFromProgID("VisualStudio.DTE") != null;
        }

        public bool IsAtomInstalled()
        {
            return FindAtom() != null;
        }

        /// <summary>
        /// The solution opens with the program registered for .sln files, the Visual Studio
        /// version selector.
        /// </summary>
        public IObservable<Unit> OpenInVisualStudio(string solutionPath)
        {
            return Observable.Start(() => processStarter.Start(solutionPath), Scheduler.Default);
        }

        public IObservable<Unit> OpenInAtom(string directory)
        {
            return Observable.Start(() => processStarter.Start(FindAtom(), "\"" + directory + "\""), Scheduler.Default);
        }

        /// <summary>
        /// Atom installs per user under the local application data folder; elsewhere it is found
        /// on the PATH.
        /// </summary>
        string FindAtom()
        {
            var installed = Path.Combine(operatingSystem.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "atom", "bin", "atom.cmd");
            return operatingSystem.FileExists(installed) ? installed : ExecutableSearch.FindOnPath("atom");
        }
    }
}

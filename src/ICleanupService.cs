using System;
using System.Reactive;

namespace GitHub
{
    /// <summary>
    /// Removes what earlier runs left behind; run at start-up by the CleanupManager.
    /// </summary>
    public interface ICleanupService
    {
        IObservable<Unit> Clean();
    }
}

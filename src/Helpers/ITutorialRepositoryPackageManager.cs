/*
 * Unpacks the tutorial repository with observable progress, and reports where it lives.
 */
using System;

namespace GitHub.Helpers
{
    public interface ITutorialRepositoryPackageManager
    {
        IObservable<ProgressResult> ExtractTutorialRepository();
        string GetRepositoryPath();
    }
}

using System;

namespace GitHub.IO
{
    public interface IGitLfsSmudgeTail
    {
        /// <summary>
        /// Follows a git command's progress through the Git LFS downloads that run after git
        /// has written the files.
        /// </summary>
        IObservable<ProgressResult> Tail(IObservable<ProgressResult> progress);
    }
}

/*
 * Declares extraction of ignore templates with ProgressResult updates, and resolution of the
 * package's destination directory.
 */
using System;
using System.Reactive;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Services;
using System.Reactive.Linq;
using System.Diagnostics.Contracts;
using GitHub.IO;

namespace GitHub.Helpers
{
    public interface IIgnoreTemplatesPackageManager
    {
        IObservable<ProgressResult> EnsureIgnoreTemplatesExtracted();
        /// <summary>
        /// createIfNeeded defaults to false and includeExpectedVersion to true.
        /// </summary>
        string GetPackageDestinationDirectory(bool createIfNeeded = false, bool includeExpectedVersion = true);
    }
}

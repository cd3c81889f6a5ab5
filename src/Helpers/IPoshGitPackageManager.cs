/*
 * Declares extraction of a PoshGit package with ProgressResult updates, and resolution of its
 * destination directory and versioned name. It also declares setup of a ProcessStartInfo
 * environment, which returns that destination directory.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using System.Runtime.Serialization.Json;
using GitHub.Models;
using GitHub.Services;
using GitHub.IO;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using System.Diagnostics.Contracts;

namespace GitHub.Helpers
{
    public interface IPoshGitPackageManager
    {
        string SetupPoshGitEnvironmentAndReturnDestinationDirectory(ProcessStartInfo processStartInfo);

        IObservable<ProgressResult> ExtractPoshGit();

        /// <summary>
        /// createIfNeeded defaults to false and includeExpectedVersion to true.
        /// </summary>
        string GetPackageDestinationDirectory(bool createIfNeeded = false, bool includeExpectedVersion = true);

        string GetPackageNameWithVersion();
    }
}

/*
 * Lists the folders where developer tools live on this machine. The .NET runtime folder comes
 * first, then every folder named by a VS...COMNTOOLS environment variable. Only folders that the
 * injected operating system abstraction reports as existing are kept. The class is one shared MEF
 * part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace GitHub.IO
{
    [Export(typeof(IDeveloperEnvironment))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeveloperEnvironment : IDeveloperEnvironment
    {
        readonly IOperatingSystem operatingSystem;

        [ImportingConstructor]
        public DeveloperEnvironment(IOperatingSystem operatingSystem)
        {
            this.operatingSystem = operatingSystem;
        }

        /// <summary>
        /// The framework folder holds csc and MSBuild; each installed Visual Studio names its
        /// tools folder in a VS...COMNTOOLS variable (VS140COMNTOOLS for 2015).
        /// </summary>
        public IEnumerable<string> GetPaths()
        {
            // Keys are sorted in descending order, ignoring case, so VS140COMNTOOLS comes before
            // VS120COMNTOOLS. For names of equal length this puts the newest Visual Studio first.
            var visualStudioTools = Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
                .Where(variable => ((string)variable.Key).StartsWith("VS", StringComparison.OrdinalIgnoreCase)
                    && ((string)variable.Key).EndsWith("COMNTOOLS", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(variable => (string)variable.Key, StringComparer.OrdinalIgnoreCase)
                .Select(variable => (string)variable.Value);

            // A trailing separator is trimmed before the existence check, so each path has one
            // form. ToList reads the environment and the disk once per call and returns that
            // snapshot.
            return new[] { RuntimeEnvironment.GetRuntimeDirectory() }
                .Concat(visualStudioTools)
                .Select(path => path.TrimEnd(Path.DirectorySeparatorChar))
                .Where(operatingSystem.DirectoryExists)
                .ToList();
        }
    }
}

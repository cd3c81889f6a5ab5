/*
 * Holds one licence notice per library as a compile-time constant. Each notice names the library
 * and its licence and ends with the shared seeProject sentence. The concatenation happens at
 * compile time, so every member stays a const.
 */
namespace GitHub.data
{
    /// <summary>
    /// The licence notice shown in About for each library the program ships with or is built with.
    /// </summary>
    public static class LicenseTexts
    {
        /// <summary>
        /// Begins with a space so it reads as a second sentence after each notice's full stop:
        /// "...the MIT License." is followed by " The full licence text...".
        /// </summary>
        const string seeProject = " The full licence text is in the project's repository and on its website.";

        /// <summary>
        /// Const values are copied into any assembly that uses them at its own compile time, so a
        /// changed text reaches another assembly only when that assembly is rebuilt.
        /// </summary>
        public const string LibGit2Sharp = "LibGit2Sharp is distributed under the MIT License." + seeProject;
        public const string libgit2 = "libgit2 is distributed under the GNU General Public License, version 2, with a linking exception." + seeProject;
        public const string ReactiveUI = "ReactiveUI is distributed under the MIT License." + seeProject;
        public const string ReactiveExtensions = "The Reactive Extensions for .NET are distributed under the Apache License, version 2.0." + seeProject;
        public const string Octokit = "Octokit.net is distributed under the MIT License." + seeProject;
        public const string Akavache = "Akavache is distributed under the MIT License." + seeProject;
        public const string JsonNet = "Json.NET is distributed under the MIT License." + seeProject;
        public const string DotNetZip = "DotNetZip is distributed under the Microsoft Public License (Ms-PL)." + seeProject;
        public const string msysgit = "msysgit (Git for Windows) is distributed under the GNU General Public License, version 2." + seeProject;
        public const string PoshGit = "posh-git is distributed under the MIT License." + seeProject;
        public const string CaliburnMicro = "Caliburn.Micro is distributed under the MIT License." + seeProject;
        public const string NLOG = "NLog is distributed under the BSD 3-Clause License." + seeProject;
        public const string Moq = "Moq is distributed under the BSD 3-Clause License." + seeProject;
        public const string xUnit = "xUnit.net is distributed under the Apache License, version 2.0." + seeProject;
        public const string AvalonEdit = "AvalonEdit is distributed under the MIT License." + seeProject;
        public const string WPFToolkit = "The WPF Toolkit is distributed under the Microsoft Public License (Ms-PL)." + seeProject;
        public const string CEF = "The Chromium Embedded Framework is distributed under the BSD 3-Clause License." + seeProject;
        public const string CefSharp = "CefSharp is distributed under the BSD 3-Clause License." + seeProject;
    }
}

/*
 * Builds the list of .gitignore templates a user can choose from, and remembers which one they
 * chose as the default. LoadTemplates can run only while Items is empty. It waits for the package
 * manager to extract the templates, then scans the package directory for top-level *.gitignore
 * files and its Global subfolder for the Windows and OSX files. It refills Items with the empty
 * option first, followed by the sorted templates. SelectedItem then goes to the name stored in
 * user settings, falling back to the first item. SaveSelected writes the selection back to
 * settings, and SelectDefault applies the stored default again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using IFile = GitHub.IO.IFile;
using GitHub.Models;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [Export(typeof(IGitIgnoreTemplatesViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GitIgnoreTemplatesViewModel : SelectionCollectionHelper<IGitIgnoreTemplate>, IGitIgnoreTemplatesViewModel
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Search pattern passed to GetFiles, so only files matching it in the searched folder
        /// itself are found.
        /// </summary>
        private const string ignoreExtension = "*.gitignore";

        private readonly IOperatingSystem operatingSystem;
        private readonly IIgnoreTemplatesPackageManager ignoreTemplatesPackageManager;
        private readonly IUserSettingsModel userSettings;
        /// <summary>
        /// Names (without extension) that mark a template as recommended; recommended templates
        /// sort ahead of the others.
        /// </summary>
        private readonly string[] recommendedIgnoreFiles;
        /// <summary>
        /// Only files in the Global folder whose name without extension is in this list are used,
        /// so any other global files there are ignored.
        /// </summary>
        private readonly string[] globalIgnoresNames;
        /// <summary>
        /// A single instance, marked recommended, that is put back at the top of Items on every
        /// load.
        /// </summary>
        private readonly IGitIgnoreTemplate emptyTemplateOption;

        [ImportingConstructor]
        public GitIgnoreTemplatesViewModel(
            IOperatingSystem operatingSystem,
            IIgnoreTemplatesPackageManager ignoreTemplatesPackageManager,
            IUserSettingsModel userSettings)
        {
            recommendedIgnoreFiles = new string[] { "VisualStudio", "Node", "Eclipse", "C++", "Windows" };
            globalIgnoresNames = new string[] { "Windows", "OSX" };
            emptyTemplateOption = new EmptyIgnoreTemplate()
            {
                IsRecommended = true
            };

            this.operatingSystem = operatingSystem;
            this.ignoreTemplatesPackageManager = ignoreTemplatesPackageManager;
            this.userSettings = userSettings;

            // Starts as true so the first load can run; after that it is true only when
            // Items.CountChanged reports a count of 0, so the command stays disabled while the
            // list is populated.
            var canLoadTemplates = this.WhenAnyObservable(x => x.Items.CountChanged)
                .Select(x => x == 0)
                .StartWith(true);

            LoadTemplates = ReactiveCommand.CreateAsyncObservable(canLoadTemplates, GetTemplates);
            // Load failures are only logged, so the list simply stays as it was.
            LoadTemplates.ThrownExceptions.Subscribe(ex =>
            {
                logger.Error("Could not load IgnoreTemplates.", ex);
            });

            SaveSelected = ReactiveCommand.CreateAsyncObservable(_ =>
                Observable.Defer(() =>
                {
                    // With nothing selected the stored default is left unchanged rather than
                    // cleared.
                    if (SelectedItem != null)
                    {
                        userSettings.DefaultGitIgnore = SelectedItem.Name;
                    }
                    return Observable.Return(Unit.Default);
                })
            );
            SaveSelected.ThrownExceptions.Subscribe(ex =>
            {
                logger.Warn("Could not save default template.", ex);
            });

            SelectDefault = ReactiveCommand.CreateAsyncObservable(_ =>
                Observable.Defer(() =>
                {
                    // If DefaultGitIgnore is "Node" and an item named Node exists, that item is
                    // selected; otherwise the first item is selected (the empty option after a
                    // load), or null when Items is empty.
                    SelectedItem = Items.FirstOrDefault(y => y.Name == userSettings.DefaultGitIgnore) ?? Items.FirstOrDefault();
                    return Observable.Return(Unit.Default);
                })
            );
            SelectDefault.ThrownExceptions.Subscribe(ex =>
            {
                logger.Warn("Could not select default template.", ex);
            });
        }

        public IReactiveCommand<ProgressResult> LoadTemplates { get; private set; }
        public IReactiveCommand<Unit> SaveSelected { get; private set; }
        public IReactiveCommand<Unit> SelectDefault { get; private set; }

        private IObservable<ProgressResult> GetTemplates(object o)
        {
            var result = ignoreTemplatesPackageManager.EnsureIgnoreTemplatesExtracted()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Finally(() =>
                {
                    var globalIgnores = FindGlobalIgnoreFiles();
                    var templates = GetAdditionalIgnoreTemplates(globalIgnores);
                    // Suppressing notifications makes the clear and the adds one batch instead of
                    // a change per item.
                    using (Items.SuppressChangeNotifications())
                    {
                        Items.Clear();
                        Items.Add(emptyTemplateOption);
                        Items.AddRange(templates);
                    }
                    // Same selection rule as SelectDefault, applied once the new items are in
                    // place.
                    SelectedItem = Items.FirstOrDefault(x => x.Name == userSettings.DefaultGitIgnore) ?? Items.FirstOrDefault();
                });

            return result;
        }

        /// <summary>
        /// Returns recommended templates first and then sorts by name within each group. For
        /// example, Android, VisualStudio and Node come out as Node, VisualStudio, Android.
        /// </summary>
        IEnumerable<IGitIgnoreTemplate> GetAdditionalIgnoreTemplates(List<IFile> globalIgnores)
        {
            var ignoreFiles = FindGitIgnoreFiles();
            var anyIgnoreFiles = ignoreFiles.Any();
            // With no top-level template files, the result is empty and the standalone Windows
            // global template is not offered either.
            if (anyIgnoreFiles)
            {
                // Determine if we need to append Windows or OSX to the main files
                var windowsGlobalIgnore = GetWindowsGlobalIgnore(globalIgnores);

                // Every main template gets all the found global files (Windows and OSX) passed in
                // to be appended.
                var items = ignoreFiles
                            .Select(file => CreateIgnoreTemplate(file, globalIgnores))
                            .ToList();

                // Windows is also offered as a template of its own, which carries the remaining
                // global files.
                if (windowsGlobalIgnore != null)
                {
                    items.Add(windowsGlobalIgnore);
                }

                // Templates whose Name is null or empty are dropped.
                return items.Where(item => !string.IsNullOrEmpty(item.Name))
                            .OrderByDescending(item => item.IsRecommended)
                            .ThenBy(item => item.Name);
            }

            return Enumerable.Empty<IGitIgnoreTemplate>();
        }

        /// <summary>
        /// Returns a template for the global Windows file with the other global files appended, or
        /// null when no Windows file was found.
        /// </summary>
        IGitIgnoreTemplate GetWindowsGlobalIgnore(List<IFile> globalIgnores)
        {
            var globalIgnoreFile = globalIgnores.FirstOrDefault(file => file.NameWithoutExtension == "Windows");
            if (globalIgnoreFile != null)
            {
                var globalsToAppend = globalIgnores.Where(x => x.NameWithoutExtension != "Windows");
                return CreateIgnoreTemplate(globalIgnoreFile, globalsToAppend);
            }
            return null;
        }

        List<IFile> FindGitIgnoreFiles()
        {
            var destinationPath = ignoreTemplatesPackageManager.GetPackageDestinationDirectory(false, true);
            return FindFilesSafely(destinationPath).ToList();
        }

        List<IFile> FindGlobalIgnoreFiles()
        {
            var destinationPath = ignoreTemplatesPackageManager.GetPackageDestinationDirectory(false, true);
            // Global ignores live in the Global subfolder of the same package directory that
            // FindGitIgnoreFiles searches.
            return FindFilesSafely(Path.Combine(destinationPath, "Global"))
                .Where(file => globalIgnoresNames.Contains(file.NameWithoutExtension))
                .ToList();
        }

        IGitIgnoreTemplate CreateIgnoreTemplate(IFile file, IEnumerable<IFile> globalsToAppend)
        {
            // A file whose NameWithoutExtension is "Node" is recommended. Because "Windows"
            // appears in both lists, the standalone Windows template is recommended too.
            var isRecommended = recommendedIgnoreFiles.Contains(file.NameWithoutExtension);
            return new GitIgnoreTemplate(file, isRecommended, globalsToAppend);
        }

        IEnumerable<IFile> FindFilesSafely(string path)
        {
            // A missing folder yields no files instead of an error.
            if (!operatingSystem.DirectoryExists(path))
            {
                return Enumerable.Empty<IFile>();
            }
            try
            {
                return operatingSystem.GetFiles(path, ignoreExtension, SearchOption.TopDirectoryOnly);
            }
            catch (DirectoryNotFoundException ex)
            {
                var message = String.Format(CultureInfo.InvariantCulture, "Could not find ignore files at path {0}", path);
                logger.Error(message, ex);
                return Enumerable.Empty<IFile>();
            }
        }
    }
}

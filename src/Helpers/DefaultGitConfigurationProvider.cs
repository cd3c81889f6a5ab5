/*
 * Supplies the starting .gitignore and .gitattributes text, both as observables so that callers
 * handle them alike. The ignore text is read from the templates package after that package has
 * been extracted. The attributes text is a fixed constant returned at once.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.IO;

namespace GitHub.Helpers
{
    [Export(typeof(IDefaultGitConfigurationProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DefaultGitConfigurationProvider : IDefaultGitConfigurationProvider
    {
        /// <summary>
        /// Every line, the last one included, ends in \r\n. The text is handed out exactly as
        /// written here, with Windows line endings.
        /// </summary>
        const string defaultGitAttributes =
            "# Let git find the text files and store them with LF line endings\r\n" +
            "* text=auto\r\n" +
            "\r\n" +
            "# Keep the line endings that Windows tools need\r\n" +
            "*.sln text eol=crlf\r\n" +
            "*.bat text eol=crlf\r\n" +
            "*.cmd text eol=crlf\r\n" +
            "\r\n" +
            "# Never change these\r\n" +
            "*.png binary\r\n" +
            "*.jpg binary\r\n" +
            "*.gif binary\r\n" +
            "*.ico binary\r\n" +
            "*.zip binary\r\n" +
            "*.dll binary\r\n" +
            "*.exe binary\r\n";

        readonly IIgnoreTemplatesPackageManager ignoreTemplates;
        readonly IOperatingSystem operatingSystem;

        [ImportingConstructor]
        public DefaultGitConfigurationProvider(IIgnoreTemplatesPackageManager ignoreTemplates, IOperatingSystem operatingSystem)
        {
            this.ignoreTemplates = ignoreTemplates;
            this.operatingSystem = operatingSystem;
        }

        /// <summary>
        /// The Visual Studio template of the .gitignore templates that ship with the program.
        /// </summary>
        public IObservable<string> GetDefaultGitIgnore()
        {
            // The file read sits after the extraction step in the chain, so it runs against the
            // package destination directory once extraction has signalled. It reads synchronously
            // inside Select, so an exception from the read reaches the subscriber as an error.
            return ignoreTemplates.EnsureIgnoreTemplatesExtracted()
                .AsCompletion()
                .Select(_ => operatingSystem.GetFile(Path.Combine(ignoreTemplates.GetPackageDestinationDirectory(), "VisualStudio.gitignore")).ReadAllText());
        }

        public IObservable<string> GetDefaultGitAttributes()
        {
            // Returns the one value and completes, with no disk access.
            return Observable.Return(defaultGitAttributes);
        }
    }
}

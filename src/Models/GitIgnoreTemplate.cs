using System.Collections.Generic;
using System.Linq;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// A .gitignore template shipped with the program (a file of the templates package), copied
    /// into a new repository with the global ignores (editor and OS files) appended to it.
    /// </summary>
    public class GitIgnoreTemplate : ReactiveObject, IGitIgnoreTemplate
    {
        readonly GitHub.IO.IFile file;
        readonly IList<GitHub.IO.IFile> globalsToAppend;
        bool isSelected;

        public GitIgnoreTemplate(GitHub.IO.IFile file, bool isRecommended, IEnumerable<GitHub.IO.IFile> globalsToAppend)
        {
            Ensure.ArgumentNotNull(file, "file");

            this.file = file;
            this.globalsToAppend = (globalsToAppend ?? Enumerable.Empty<GitHub.IO.IFile>()).ToList();
            IsRecommended = isRecommended;
        }

        public string Name
        {
            get { return file.NameWithoutExtension; }
        }

        public string FilePath
        {
            get { return file.FullName; }
        }

        public bool CanCopy
        {
            get { return file.Exists; }
        }

        public bool IsRecommended { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { this.RaiseAndSetIfChanged(ref isSelected, value); }
        }

        public void CopyTo(string target, bool overwrite)
        {
            file.CopyTo(target, overwrite);
            foreach (var global in globalsToAppend)
            {
                System.IO.File.AppendAllText(target, "\n" + global.ReadAllText());
            }
        }
    }
}

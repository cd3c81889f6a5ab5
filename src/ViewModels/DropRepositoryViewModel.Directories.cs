using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GitHub.ViewModels
{
    public partial class DropRepositoryViewModel
    {
        /// <summary>
        /// The folders among the files and folders dragged in from the shell; none when the drag
        /// carries no files.
        /// </summary>
        ICollection<string> GetDroppedDirectories(IDataObject data)
        {
            var paths = data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null)
                return new List<string>();

            return paths.Where(operatingSystem.DirectoryExists).ToList();
        }
    }
}

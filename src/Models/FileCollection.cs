using System.Collections.Generic;
using GitHub.ViewModels;
using GitHub.Extensions;

namespace GitHub.Models
{
    public class FileCollection : SelectionCollectionHelper<IFileViewModel>
    {
        /// <summary>
        /// Creates a collection of change files and enables change tracking
        /// </summary>
        public FileCollection() 
            : base()
        {
            // Lets the list raise notifications when a file's own properties change, not just on
            // add or remove; the constructor taking files leaves this off.
            Items.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// Creates a collection of change files using the provided collection
        /// </summary>
        /// <param name="files">List of files to initialize collection with.</param>
        public FileCollection(IEnumerable<IFileViewModel> files) 
            : base(files)
        {
        }

        /// <summary>
        /// The SHA-value associated with a commit/branch/diff, depending on the context in which this collection is being used
        /// </summary>
        public string Sha { get; set; }
    }
}

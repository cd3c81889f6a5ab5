/*
 * Holds a commit's Sha together with the paths of the files it touches; both are required non-null
 * at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Helpers;

namespace GitHub.Models
{
    public class FilesInCommit
    {
        private readonly Sha sha;
        private readonly IEnumerable<string> files;

        public FilesInCommit(Sha sha, IEnumerable<string> files)
        {
            Ensure.ArgumentNotNull(sha, "sha");
            Ensure.ArgumentNotNull(files, "files");

            this.sha = sha;
            this.files = files;
        }

        public Sha Sha
        {
            get
            {
                return sha;
            }
        }

        public IEnumerable<string> Files
        {
            get
            {
                return files;
            }
        }

        public int FileCount
        {
            get
            {
                if (files == null)
                    return 0;
                // Count() enumerates the sequence on every read, so a lazy sequence is evaluated
                // again each time FileCount is used.
                return files.Count();
            }
        }
    }
}

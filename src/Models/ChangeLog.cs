/*
 * Holds a downloaded change log: the release entries plus the moment it was fetched, which
 * ChangeLogFetcher stamps after the download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Models
{
    public class ChangeLog
    {
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "We'll fix this as we need to make changes.")]
        public List<ChangeLogEntry> Releases { get; set; }
        public DateTimeOffset FetchedOn { get; set; }
    }
}

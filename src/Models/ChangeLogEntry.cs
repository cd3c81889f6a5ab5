/*
 * Describes one release in the change log: its version string, a description and the list of
 * individual change lines.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Models
{
    public class ChangeLogEntry
    {
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "We'll fix this as we need to make changes.")]
        public List<string> Changes { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
    }
}

using System.Collections.Generic;
using System.IO;

namespace GitHub.Extensions
{
    public static class StreamReaderExtensions
    {
        /// <summary>
        /// The lines up to the end of the stream, read as they are enumerated.
        /// </summary>
        public static IEnumerable<string> ReadLines(this StreamReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }
}

/*
 * Immutable record of one changed file: its change-type string, its path and a previous path, all
 * set once through the constructor.
 */
namespace GitHub.Helpers
{
    public class Status
    {
        public Status(string changeType, string filePath, string oldFilePath)
        {
            ChangeType = changeType;
            FilePath = filePath;
            OldFilePath = oldFilePath;
        }

        public string ChangeType { get; private set; }
        public string FilePath { get; private set; }
        public string OldFilePath { get; private set; }
    }
}

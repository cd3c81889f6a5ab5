namespace GitHub.ViewModels
{
    public class BrowseForDirectoryResult
    {
        public BrowseForDirectoryResult(bool success, string selectedPath)
        {
            Success = success;
            SelectedPath = selectedPath;
        }

        /// <summary>
        /// False when the user cancelled; SelectedPath is null then.
        /// </summary>
        public bool Success { get; private set; }

        public string SelectedPath { get; private set; }
    }
}

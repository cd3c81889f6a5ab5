namespace GitHub.IO
{
    public interface IProcessStarter
    {
        /// <summary>
        /// Opens a file, folder or program the way the shell does.
        /// </summary>
        void Start(string fileName);
        void Start(string fileName, string arguments);

        /// <summary>
        /// Opens the file in the editor registered for it, or with its default program when it
        /// has no editor.
        /// </summary>
        void OpenToEdit(string path);
    }
}

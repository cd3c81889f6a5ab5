namespace GitHub.IO
{
    public interface IProcess
    {
        int Id { get; }
        string ProcessName { get; }

        /// <summary>
        /// Brings the process's main window to the front, restoring it if minimized.
        /// </summary>
        void Show();
    }
}

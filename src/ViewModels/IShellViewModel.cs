namespace GitHub.ViewModels
{
    /// <summary>
    /// The main window's view model: the modal and login shell, the progress dialog and whether the
    /// main content takes input.
    /// </summary>
    public interface IShellViewModel : ILoginShell
    {
        bool MainContentEnabled { get; }
        IProgressViewModel ProgressDialog { get; }
    }
}

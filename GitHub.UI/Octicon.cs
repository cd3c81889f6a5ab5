namespace GitHub.UI
{
    /// <summary>
    /// The icons that OcticonImage draws. Names follow the icon names, with '-' written as '_'.
    /// </summary>
    public enum Octicon
    {
        alert,
        desktop_download,
        device_desktop,
        diff_added,
        diff_modified,
        diff_removed,
        diff_renamed,
        @lock,
        question,
        repo,
        repo_create,
        repo_forked
    }
}

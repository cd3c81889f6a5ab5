/*
 * Names the failures that ErrorMessageTranslator looks up in its message dictionary to get a
 * heading and message.
 */
namespace GitHub.Extensions
{
    /// <summary>
    /// Which failure a user error reports; each has its own heading and message.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Used as the fallback when an error type has no entry of its own. It is also the only
        /// type whose heading a matched translation replaces.
        /// </summary>
        Global,
        AtomLaunchFailed,
        BranchCheckoutFailed,
        BranchCreateFailed,
        BranchDeleteFailed,
        BranchPublishFailed,
        BranchUnpublishFailed,
        CacheMigrationFailed,
        CannotDropFolder,
        ClipboardFailed,
        ClonedFailed,
        CommitCreateFailed,
        CommitFilesLoadFailed,
        CommitUndoFailed,
        CreatePullRequestFailed,
        DefaultClonePathInvalid,
        DeleteEnterpriseServerFailed,
        DiscardAllChangesFailed,
        DiscardFileChangesFailed,
        EnterpriseConnectFailed,
        GitExtractionFailed,
        IgnoreFileFailed,
        InvalidRepositoryDirectory,
        LoadingWorkingDirectoryFailed,
        LoginFailed,
        MenuActionFailed,
        PublishFailed,
        RefreshFailed,
        RepoAddFailed,
        RepoCorrupted,
        RepoCreationFailed,
        RepoCreationOnGitHubFailed,
        RepositoryCacheLoadFailed,
        ResetToCommitFailed,
        SaveRepositorySettingsFailed,
        ScanFailed,
        ShareFailed,
        ShellFailed,
        VisualStudioLaunchFailed
    }
}

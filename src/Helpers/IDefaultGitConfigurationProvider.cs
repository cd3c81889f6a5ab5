using System;

namespace GitHub.Helpers
{
    /// <summary>
    /// The .gitignore and .gitattributes that the repository settings offer as a start.
    /// </summary>
    public interface IDefaultGitConfigurationProvider
    {
        IObservable<string> GetDefaultGitIgnore();
        IObservable<string> GetDefaultGitAttributes();
    }
}

/*
 * Build identity: full and short SHA, version and release string.
 */
using System;

namespace GitHub.ViewModels
{
    public interface IAppVersionProvider
    {
        string Sha { get; }
        string ShortSha { get; }
        Version Version { get; }
        string Release { get; }
    }
}

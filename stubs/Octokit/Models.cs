// Stand-in for the hosting service's client library (namespace Octokit): the data the REST API returns
// and the program reads. Written from the program's callers; properties are PascalCase and the
// connection maps them to the API's snake_case names.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Octokit
{
    public class Account
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string AvatarUrl { get; set; }
        public int OwnedPrivateRepos { get; set; }
        public Plan Plan { get; set; }
    }

    public class User : Account
    {
        public bool SiteAdmin { get; set; }
    }

    public class Organization : Account
    {
    }

    public class Plan
    {
        public long PrivateRepos { get; set; }
    }

    public class Repository
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public User Owner { get; set; }
        public string CloneUrl { get; set; }
        public string HtmlUrl { get; set; }
        public bool Private { get; set; }
        public bool Fork { get; set; }
        public Repository Parent { get; set; }
        public string DefaultBranch { get; set; }
        public bool HasIssues { get; set; }
        public bool HasWiki { get; set; }
        public bool HasDownloads { get; set; }
    }

    public class PullRequest
    {
        public int Number { get; set; }
        public Uri HtmlUrl { get; set; }
        public GitReference Head { get; set; }
    }

    // One end (head or base) of a pull request: a branch of a repository.
    public class GitReference
    {
        public string Ref { get; set; }

        [JsonProperty("repo")]
        public Repository Repository { get; set; }
    }

    public class SshKey
    {
        public string Key { get; set; }
    }

    public class EmailAddress
    {
        public string Email { get; set; }
        public bool Primary { get; set; }
    }

    // The body of an error response: {"message": ..., "errors": [{"message"}]}.
    public class ApiError
    {
        public string Message { get; set; }
        public IReadOnlyList<ApiErrorDetail> Errors { get; set; }
    }

    public class ApiErrorDetail
    {
        public string Message { get; set; }
    }

    public enum TwoFactorType
    {
        Unknown,
        Sms,
        AuthenticatorApp
    }

    // The user's answer to a two-factor challenge.
    public class TwoFactorChallengeResult
    {
        public TwoFactorChallengeResult(string authenticationCode)
        {
            AuthenticationCode = authenticationCode;
        }

        public string AuthenticationCode { get; private set; }
    }

    // The program's name and version, sent as the User-Agent of every request.
    public class ProductHeaderValue
    {
        public ProductHeaderValue(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
    }
}

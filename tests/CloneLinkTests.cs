using System;
using GitHub.Primitives;
using Xunit;

namespace GitHub.Tests
{
    // Cloning from a link (command line / URL protocol, drag and drop, clone tab)
    // reads the host, owner, name and the branch, pull request and file parts from the link.
    public class CloneLinkTests
    {
        [Fact]
        public void CloneLinksYieldHostOwnerNameAndTheirBranchPullRequestAndFileParts()
        {
            // Implicit conversion from string; the .git suffix is dropped from the repository
            // name.
            UriString https = "https://github.com/octo/hello-world.git";
            Assert.True(https.IsValidUri && https.IsHypertextTransferProtocol);
            Assert.Equal("github.com", https.Host);
            Assert.Equal("octo/hello-world", https.NameWithOwner);
            Assert.Equal("hello-world", https.RepositoryName);
            Assert.Null(https.Branch);

            var scp = new UriString("git@ghe.example.com:octo/hello-world.git");
            // The scp-style user@host:path form is not a valid URI but still counts as an SSH
            // address, and it matches an API URI on the same host.
            Assert.False(scp.IsValidUri);
            Assert.True(scp.IsValidSshAddress);
            Assert.Equal("ghe.example.com", scp.Host);
            Assert.Equal("octo", scp.Owner);
            Assert.Equal("hello-world", scp.RepositoryName);
            Assert.True(scp.IsSameHost(new Uri("https://ghe.example.com/api/v3/")));

            var ssh = new UriString("ssh://git@github.com/octo/hello-world.git");
            Assert.True(ssh.IsValidUri && ssh.IsValidSshAddress && !ssh.IsHypertextTransferProtocol);
            Assert.True(ssh.IsSameHost(https));

            // Everything after tree/, slashes included, is taken as the branch.
            var tree = new UriString("https://github.com/octo/hello-world/tree/feature/new-thing");
            Assert.Equal("octo/hello-world", tree.NameWithOwner);
            Assert.Equal("feature/new-thing", tree.Branch);

            // After blob/, the first segment is the branch and the rest, percent-decoded, is the
            // file to open.
            var blob = new UriString("https://github.com/octo/hello-world/blob/master/docs/read%20me.md");
            Assert.Equal("master", blob.Branch);
            Assert.Equal("docs/read me.md", blob.RelativePathToOpen);

            Assert.Equal("12", new UriString("https://github.com/octo/hello-world/pull/12").PullRequest);

            // Query parameters give the branch, the decoded file path and the pull request number,
            // while the repository name still comes from the path.
            var query = new UriString("https://github.com/octo/hello-world?branch=dev&filepath=src%2Fa.cs&pr=7");
            Assert.Equal("hello-world", query.RepositoryName);
            Assert.Equal("dev", query.Branch);
            Assert.Equal("src/a.cs", query.RelativePathToOpen);
            Assert.Equal("7", query.PullRequest);

            // The link text is kept as given, so it can be handed on to another instance.
            Assert.Equal("https://github.com/octo/hello-world/pull/12", (string)(UriString)"https://github.com/octo/hello-world/pull/12");

            UriString invalid = "this is no link";
            // Text that is neither a URI nor an SSH address gives null parts instead of throwing,
            // and a null string converts to a null UriString.
            Assert.False(invalid.IsValidUri || invalid.IsValidSshAddress);
            Assert.Null(invalid.Host);
            Assert.Null(invalid.RepositoryName);
            Assert.Null((UriString)(string)null);
        }

        // Signing in and the git credential helper tell the public service from an enterprise server
        // by these addresses; the credential helper gets a bare host name from git.
        [Fact]
        public void PublicServiceAndEnterpriseServerHaveTheirOwnWebApiAndCredentialAddresses()
        {
            var dotCom = HostAddress.GitHubDotComHostAddress;
            // Assert.Same: creating from any of the public service's addresses returns its single
            // shared instance.
            Assert.Same(dotCom, HostAddress.Create(dotCom.ApiUri));
            Assert.Same(dotCom, HostAddress.Create(dotCom.WebUri));
            Assert.Same(dotCom, HostAddress.Create(dotCom.CredentialCacheKeyHost));

            // For the public service, the web address drops the API host's "api." prefix, and the
            // credential key is the bare web host.
            var github = HostAddress.Create(new Uri("https://api.github.com/"));
            Assert.Equal(new Uri("https://github.com/"), github.WebUri);
            Assert.Equal(new Uri("https://api.github.com/"), github.ApiUri);
            Assert.Equal("github.com", github.CredentialCacheKeyHost);

            // The enterprise API address ends in /api/v3/; the web address is the server root, and
            // the credential key is the host name alone.
            var enterprise = HostAddress.Create(new Uri("https://ghe.example.com/api/v3/"));
            Assert.NotSame(dotCom, enterprise);
            Assert.Equal(new Uri("https://ghe.example.com/"), enterprise.WebUri);
            Assert.Equal(new Uri("https://ghe.example.com/api/v3/"), enterprise.ApiUri);
            Assert.Equal("ghe.example.com", enterprise.CredentialCacheKeyHost);
            // A bare host name, as git hands it to the credential helper, expands to the same API
            // address.
            Assert.Equal(enterprise.ApiUri, HostAddress.Create("ghe.example.com").ApiUri);

            // Text with spaces is not a host, so Create throws.
            Assert.Throws<InvalidOperationException>(() => HostAddress.Create("not a host"));
        }
    }
}

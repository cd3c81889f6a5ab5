using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GitHub.Api;
using HostingService;
using Octokit;
using Xunit;

namespace GitHub.Tests
{
    // Signing in to a host, listing its repositories for cloning, creating one, git over HTTP and listing open pull
    // requests (jobs C, E3, F12, F13), through the program's API client against the stand-in server on 127.0.0.1.
    public class HostingServiceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "hosting-" + Guid.NewGuid().ToString("N"));
        readonly HostingServer server;

        public HostingServiceTests()
        {
            var data = new ServiceData();
            data.Users.Add(new UserRecord { Login = "octo", Password = "secret", Email = "octo@example.com", PrivateRepos = 1 });
            data.Users.Add(new UserRecord { Login = "guard", Password = "pw", TwoFactor = "sms", TwoFactorCode = "123456" });
            data.Organizations.Add(new OrganizationRecord { Login = "acme", Members = { "octo" }, PrivateRepos = 5 });
            data.Repositories.Add(new RepositoryRecord { Owner = "hubot", Name = "tool" });
            data.Repositories.Add(new RepositoryRecord { Owner = "upstream", Name = "tool" });
            data.PullRequests.Add(new PullRequestRecord { Number = 1, Repository = "hubot/tool", HeadRepository = "hubot/tool", Head = "feature", Base = "master" });
            data.PullRequests.Add(new PullRequestRecord { Number = 2, Repository = "upstream/tool", HeadRepository = "hubot/tool", Head = "fix", Base = "master" });
            data.PullRequests.Add(new PullRequestRecord { Number = 3, Repository = "hubot/tool", HeadRepository = "hubot/tool", Head = "old", Base = "master", State = "closed" });
            Directory.CreateDirectory(folder);
            data.Save(Path.Combine(folder, "data.json"));
            server = new HostingServer(folder, 0);
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        ApiClient NewClient()
        {
            return new ApiClient(HostAddress.Create(server.BaseUri));
        }

        static Func<TwoFactorRequiredException, IObservable<TwoFactorChallengeResult>> Answer(string code, Action<TwoFactorType> asked = null)
        {
            return ex =>
            {
                asked?.Invoke(ex.TwoFactorType);
                return Observable.Return(new TwoFactorChallengeResult(code));
            };
        }

        [Fact]
        public void OpenPullRequestsOfTheRepositoryAndItsUpstreamAreListed()
        {
            List<GitHub.Models.PullRequestModel> listed = null;
            var host = WorkspaceJobTests.Fake.Of<IRepositoryHost>(("get_ApiClient", _ => NewClient()));
            var repository = WorkspaceJobTests.Fake.Of<GitHub.Models.IRepositoryModel>(("get_RepositoryHost", _ => host),
                ("get_Owner", _ => "hubot"), ("get_Name", _ => "tool"), ("get_UpstreamRemoteName", _ => "upstream"),
                ("set_OpenPullRequests", args => { listed = (List<GitHub.Models.PullRequestModel>)args[0]; return null; }));
            var newPullRequest = WorkspaceJobTests.Fake.Of<GitHub.ViewModels.INewPullRequestViewModel>(
                ("get_Create", _ => ReactiveUI.ReactiveCommand.CreateAsyncObservable(__ => Observable.Return<PullRequest>(null))));

            new GitHub.ViewModels.PullRequestViewModel(repository, newPullRequest).RefreshOpenPullRequests().DefaultIfEmpty().Wait();

            Assert.Equal(new[] { "1 feature", "2 fix" }, listed.Select(p => p.Id + " " + p.CompareBranch).OrderBy(x => x));
            Assert.All(listed, p => Assert.Equal("hubot/tool", p.CompareRepositoryNameWithOwner));
        }

        [Fact]
        public async Task SignInNeedsTheRightPasswordAndTheTwoFactorCode()
        {
            var client = NewClient();
            var wrong = await Assert.ThrowsAsync<AuthorizationException>(async () => await client.LogIn("octo", "nope", Answer("x")));
            Assert.IsNotType<TwoFactorRequiredException>(wrong);
            Assert.Equal("octo", (await client.LogIn("octo", "secret", Answer("x"))).Login);
            Assert.Equal("octo@example.com", (await client.GetEmails()).Single(e => e.Primary).Email);

            var asked = TwoFactorType.Unknown;
            await Assert.ThrowsAsync<TwoFactorRequiredException>(async () => await NewClient().LogIn("guard", "pw", Answer("000000")));
            var guard = NewClient();
            Assert.Equal("guard", (await guard.LogIn("guard", "pw", Answer("123456", t => asked = t))).Login);
            Assert.Equal(TwoFactorType.Sms, asked);
            Assert.Equal("guard", (await guard.GetUser()).Login);
        }

        [Fact]
        public async Task RepositoriesOfTheUserAndAnOrganizationAreListedAndNamesAreUniquePerAccount()
        {
            var client = NewClient();
            await client.LogIn("octo", "secret", Answer(null));
            await client.CreateRepository(new GitHubRepository("mine", "d", false, true, true, true), "octo", true);
            await client.CreateRepository(new GitHubRepository("shared", null, true, true, true, true), "acme", false);
            await Assert.ThrowsAsync<RepositoryExistsException>(async () =>
                await client.CreateRepository(new GitHubRepository("Mine", null, false, true, true, true), "octo", true));
            await client.CreateRepository(new GitHubRepository("secret1", null, true, true, true, true), "octo", true);
            await Assert.ThrowsAsync<PrivateRepositoryQuotaExceededException>(async () =>
                await client.CreateRepository(new GitHubRepository("secret2", null, true, true, true, true), "octo", true));

            var own = await client.GetCurrentUserRepositoriesStreamed().ToList();
            Assert.Equal(new[] { "acme/shared", "octo/mine", "octo/secret1" }, own.Select(r => r.FullName).OrderBy(n => n));
            Assert.All(own, r => Assert.Equal(client.HostAddress.ApiUri, r.HostUri));
            var organization = await client.GetOrganizationRepositoriesStreamed("acme").ToList();
            Assert.Equal("shared", organization.Single().Name);
            Assert.Equal(new Uri(server.BaseUri, "acme/shared.git").ToString(), organization.Single().CloneUrl);
            Assert.Empty(await NewClient().GetOrganizationRepositoriesStreamed("acme").ToList());
        }

        [Fact]
        public async Task RepositoriesCloneAndTakePushesOnlyWithCredentials()
        {
            var client = NewClient();
            await client.LogIn("octo", "secret", Answer(null));
            var repository = await client.CreateRepository(new GitHubRepository("code", null, false, true, true, true), "octo", true);

            var work = Path.Combine(folder, "work");
            Git(folder, "clone", repository.CloneUrl, work);
            Git(work, "commit", "--allow-empty", "-m", "first");
            int exitCode;
            RunGit(work, new[] { "push", "origin", "HEAD:master" }, out exitCode);
            Assert.NotEqual(0, exitCode);
            Git(work, "push", repository.CloneUrl.Replace("http://", "http://octo:secret@"), "HEAD:master");

            var copy = Path.Combine(folder, "copy");
            Git(folder, "clone", repository.CloneUrl, copy);
            Assert.Equal(Git(work, "rev-parse", "HEAD"), Git(copy, "rev-parse", "origin/master"));
        }

        static string Git(string directory, params string[] arguments)
        {
            int exitCode;
            var output = RunGit(directory, arguments, out exitCode);
            Assert.True(exitCode == 0, output);
            return output.Trim();
        }

        static string RunGit(string directory, string[] arguments, out int exitCode)
        {
            var startInfo = new ProcessStartInfo("git", "-c user.name=T -c user.email=t@example.com -c credential.helper= "
                + string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.Environment["GIT_TERMINAL_PROMPT"] = "0";
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output + error.Result;
            }
        }
    }
}

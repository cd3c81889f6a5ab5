using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Api;
using HostingService;
using Octokit;
using Xunit;

namespace GitHub.Tests
{
    // Listing open pull requests (job F13), through the program's API client against the stand-in server on
    // 127.0.0.1.
    public class HostingServiceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "hosting-" + Guid.NewGuid().ToString("N"));
        readonly HostingServer server;

        public HostingServiceTests()
        {
            var data = new ServiceData();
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
    }
}

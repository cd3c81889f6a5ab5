// Stand-in for the hosting service: an HTTP server on 127.0.0.1 that answers the REST calls the program makes under
// /api/v3/ (the signed-in user, e-mails, organizations, repositories, creating a repository, pull requests,
// assignees, SSH keys; basic sign-in with a two-factor challenge), the enterprise probe (/site/sha),
// avatars (/avatars/<login>, and a user's by e-mail address at /avatars/u/e?email=), and git over HTTP for the repositories it keeps (/<owner>/<name>.git, served by
// git http-backend as a CGI; pushing needs a user's basic credentials).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HostingService
{
    public class HostingServer : IDisposable
    {
        const string apiPrefix = "/api/v3/";
        const string siteSha = "5d2f0e0c1a6b3f4e8d9c7b6a5f4e3d2c1b0a9f8e";
        static readonly byte[] avatarPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
        static readonly Regex gitPathRegex = new Regex("^/([^/]+)/([^/]+?)(?:\\.git)?/(info/refs|git-upload-pack|git-receive-pack|HEAD|objects/.+)$");
        static readonly Regex repositoryNameRegex = new Regex("^[A-Za-z0-9._-]+$");

        readonly string dataFile;
        readonly string repositoriesFolder;
        readonly ServiceData data;
        readonly HttpListener listener = new HttpListener();
        Thread listenerThread;
        volatile bool stopped;

        // port 0: a free port of the server's choosing.
        public HostingServer(string dataFolder, int port)
        {
            Directory.CreateDirectory(dataFolder);
            dataFile = Path.Combine(dataFolder, "data.json");
            repositoriesFolder = Path.Combine(dataFolder, "repositories");
            data = ServiceData.Load(dataFile);
            foreach (var repository in data.Repositories)
                CreateBareRepository(repository);

            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUri = new Uri("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add(BaseUri.ToString());
        }

        public Uri BaseUri { get; private set; }

        public void Start()
        {
            listener.Start();
            listenerThread = new Thread(Listen) { IsBackground = true };
            listenerThread.Start();
        }

        public void Dispose()
        {
            stopped = true;
            listener.Close();
            listenerThread?.Join();
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    if (stopped)
                        return;
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                Match git;
                if (path.StartsWith(apiPrefix, StringComparison.Ordinal))
                {
                    int status;
                    object body;
                    lock (data)
                        body = Api(request, response, path.Substring(apiPrefix.Length).TrimEnd('/'), out status);
                    // No X-RateLimit headers are added here, unlike the real API, which sends them
                    // with its answers.
                    WriteJson(response, status, body);
                }
                else if (path == "/site/sha")
                {
                    Write(response, 200, "text/plain", Encoding.ASCII.GetBytes(siteSha));
                }
                else if (path == "/avatars/u/e" && data.Users.Any(u => string.Equals(u.Email, request.QueryString["email"], StringComparison.OrdinalIgnoreCase)))
                {
                    // Every known account or e-mail address gets the same fixed image here, not a
                    // picture of its own as on the real service.
                    Write(response, 200, "image/png", avatarPng);
                }
                else if (path.StartsWith("/avatars/", StringComparison.Ordinal) && FindAccountJson(path.Substring("/avatars/".Length)) != null)
                {
                    Write(response, 200, "image/png", avatarPng);
                }
                else if ((git = gitPathRegex.Match(path)).Success)
                {
                    ServeGit(request, response, git.Groups[1].Value, git.Groups[2].Value, git.Groups[3].Value);
                }
                else
                {
                    throw NotFound();
                }
            }
            catch (ServiceError e)
            {
                foreach (var header in e.Headers)
                    response.AddHeader(header.Key, header.Value);
                // Error bodies carry only message and errors here; the real API also adds a
                // documentation_url.
                WriteJson(response, e.Status, new { e.Message, e.Errors });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try
                {
                    WriteJson(response, 500, new { e.Message });
                }
                catch (Exception)
                {
                    // The answer had already begun; the connection just closes.
                }
            }
            finally
            {
                response.Close();
            }
        }

        object Api(HttpListenerRequest request, HttpListenerResponse response, string path, out int status)
        {
            status = 200;
            var get = request.HttpMethod == "GET";
            var post = request.HttpMethod == "POST";
            var user = Authenticate(request, true);
            var segments = path.Split('/');

            if (segments[0] == "user")
            {
                if (user == null)
                    throw new ServiceError(401, "Requires authentication");
                if (path == "user" && get)
                    return AccountJson(user.Id, user.Login, user.Name, user.Email, user.PrivateRepos);
                if (path == "user/emails" && get)
                    return new[] { new { user.Email, Primary = true, Verified = true } };
                if (path == "user/orgs" && get)
                    return Page(request, response, data.Organizations.Where(o => IsMember(user, o.Login)).Select(o => FindAccountJson(o.Login)));
                if (path == "user/repos" && get)
                    return Page(request, response, data.Repositories.Where(r => IsMember(user, r.Owner)).Select(RepositoryJson));
                if (path == "user/repos" && post)
                {
                    status = 201;
                    return CreateRepository(request, user.Login, user.PrivateRepos);
                }
                if (path == "user/keys" && get)
                    return user.SshKeys;
                if (path == "user/keys" && post)
                {
                    status = 201;
                    return AddKey(request, user);
                }
            }
            else if (segments[0] == "orgs" && segments.Length == 3 && segments[2] == "repos")
            {
                var organization = data.FindOrganization(segments[1]);
                if (organization == null)
                    throw NotFound();
                if (get)
                    return Page(request, response, data.Repositories.Where(r => r.Owner == organization.Login && CanRead(user, r)).Select(RepositoryJson));
                if (post)
                {
                    if (user == null)
                        throw new ServiceError(401, "Requires authentication");
                    if (!IsMember(user, organization.Login))
                        throw new ServiceError(403, "You need to be a member of " + organization.Login + " to create repositories in it.");
                    status = 201;
                    return CreateRepository(request, organization.Login, organization.PrivateRepos);
                }
            }
            else if (segments[0] == "repos" && segments.Length >= 3)
            {
                var repository = data.FindRepository(segments[1], segments[2]);
                if (repository == null || !CanRead(user, repository))
                    throw NotFound();
                var rest = string.Join("/", segments.Skip(3));
                if (rest == "" && get)
                    return RepositoryJson(repository);
                // Only the state filter is read here. The real API's head, base, sort and
                // direction parameters are ignored.
                if (rest == "pulls" && get)
                {
                    var state = request.QueryString["state"] ?? "open";
                    return Page(request, response, data.PullRequests
                        .Where(p => p.Repository == repository.FullName && (state == "all" || p.State == state))
                        .Select(PullRequestJson));
                }
                if (rest == "pulls" && post)
                {
                    if (user == null)
                        throw new ServiceError(401, "Requires authentication");
                    status = 201;
                    return CreatePullRequest(request, repository);
                }
                if (rest == "assignees" && get)
                {
                    // The real assignee list is everyone with push access to the repository. Here
                    // it is the organization's members, or the owner alone for a user's
                    // repository.
                    var organization = data.FindOrganization(repository.Owner);
                    var logins = organization == null ? new List<string> { repository.Owner } : organization.Members;
                    return Page(request, response, logins.Select(FindAccountJson).Where(a => a != null));
                }
            }
            throw NotFound();
        }

        // The user whose basic credentials (login or e-mail, and password) the request carries; null without any.
        // For a two-factor account the API also needs the X-GitHub-OTP header with the account's code.
        UserRecord Authenticate(HttpListenerRequest request, bool checkTwoFactor)
        {
            var header = request.Headers["Authorization"];
            // Only Basic credentials with the account's password are understood. Any other
            // Authorization scheme, such as the real API's token header, leaves the request
            // anonymous instead of rejecting it.
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;

            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            UserRecord user;
            lock (data)
                user = data.Users.FirstOrDefault(u => string.Equals(u.Login, credentials[0], StringComparison.OrdinalIgnoreCase)
                    || string.Equals(u.Email, credentials[0], StringComparison.OrdinalIgnoreCase));
            if (user == null || credentials.Length < 2 || credentials[1] != user.Password)
                throw new ServiceError(401, "Bad credentials");
            if (checkTwoFactor && user.TwoFactor != null && request.Headers["X-GitHub-OTP"] != user.TwoFactorCode)
            {
                var error = new ServiceError(401, "Must specify two-factor authentication OTP code.");
                error.Headers["X-GitHub-OTP"] = "required; " + user.TwoFactor;
                throw error;
            }
            return user;
        }

        bool IsMember(UserRecord user, string accountLogin)
        {
            if (user == null)
                return false;
            if (string.Equals(user.Login, accountLogin, StringComparison.OrdinalIgnoreCase))
                return true;
            var organization = data.FindOrganization(accountLogin);
            return organization != null && organization.Members.Any(m => string.Equals(m, user.Login, StringComparison.OrdinalIgnoreCase));
        }

        bool CanRead(UserRecord user, RepositoryRecord repository)
        {
            return !repository.Private || IsMember(user, repository.Owner);
        }

        object CreateRepository(HttpListenerRequest request, string owner, int privateReposInPlan)
        {
            // Only name, description, private, has_issues, has_wiki and has_downloads are read.
            // Options the real API takes, such as auto_init, are ignored, so no initial commit is
            // made.
            var body = ReadBody(request);
            var name = (string)body["name"];
            if (string.IsNullOrEmpty(name))
                throw Invalid("Repository", "name", "missing_field", "name is missing");
            if (!repositoryNameRegex.IsMatch(name) || name == "." || name == "..")
                throw Invalid("Repository", "name", "invalid", "name is invalid");
            if (data.FindRepository(owner, name) != null)
                throw Invalid("Repository", "name", "custom", "name already exists on this account");
            var isPrivate = (bool?)body["private"] ?? false;
            if (isPrivate && data.Repositories.Count(r => r.Private && r.Owner == owner) >= privateReposInPlan)
                throw Invalid("Repository", "private", "custom", "name can't be private. You are over your quota of private repositories.");

            var repository = new RepositoryRecord
            {
                Id = data.NextId(),
                Owner = owner,
                Name = name,
                Description = (string)body["description"],
                Private = isPrivate,
                HasIssues = (bool?)body["has_issues"] ?? true,
                HasWiki = (bool?)body["has_wiki"] ?? true,
                HasDownloads = (bool?)body["has_downloads"] ?? true
            };
            CreateBareRepository(repository);
            data.Repositories.Add(repository);
            data.Save(dataFile);
            return RepositoryJson(repository);
        }

        // head is "branch" of the repository itself or "owner:branch" of a fork of it.
        object CreatePullRequest(HttpListenerRequest request, RepositoryRecord repository)
        {
            // The real API also accepts an issue number in place of a title. It refuses a second
            // open pull request for the same head, or one with no commits between head and base;
            // neither check is done here.
            var body = ReadBody(request);
            var title = (string)body["title"];
            var head = (string)body["head"] ?? "";
            var baseBranch = (string)body["base"];
            if (string.IsNullOrEmpty(title))
                throw Invalid("PullRequest", "title", "missing_field", "title is missing");
            if (baseBranch == null || !BranchExists(repository, baseBranch))
                throw Invalid("PullRequest", "base", "invalid", "base is invalid");
            var headParts = head.Split(new[] { ':' }, 2);
            var headRepository = headParts.Length == 1 ? repository : data.Repositories.FirstOrDefault(r =>
                string.Equals(r.Owner, headParts[0], StringComparison.OrdinalIgnoreCase) && (r == repository || r.Parent == repository.FullName));
            var headBranch = headParts.Last();
            if (headRepository == null || !BranchExists(headRepository, headBranch))
                throw Invalid("PullRequest", "head", "invalid", "head is invalid");

            var pullRequest = new PullRequestRecord
            {
                Number = data.PullRequests.Where(p => p.Repository == repository.FullName).Select(p => p.Number).DefaultIfEmpty(0).Max() + 1,
                Repository = repository.FullName,
                HeadRepository = headRepository.FullName,
                Head = headBranch,
                Base = baseBranch,
                Title = title,
                Body = (string)body["body"]
            };
            data.PullRequests.Add(pullRequest);
            data.Save(dataFile);
            return PullRequestJson(pullRequest);
        }

        object AddKey(HttpListenerRequest request, UserRecord user)
        {
            var body = ReadBody(request);
            var key = ((string)body["key"] ?? "").Trim();
            if (key.Length == 0)
                throw Invalid("PublicKey", "key", "missing_field", "key is missing");
            if (data.Users.Any(u => u.SshKeys.Any(k => k.Key == key)))
                throw Invalid("PublicKey", "key", "custom", "key is already in use");

            var record = new KeyRecord { Id = data.NextId(), Title = (string)body["title"], Key = key };
            user.SshKeys.Add(record);
            data.Save(dataFile);
            return record;
        }

        object AccountJson(int id, string login, string name, string email, int privateReposInPlan)
        {
            // Only a few of the real account fields are given. In particular, there is no type
            // field telling a user from an organization.
            return new
            {
                Id = id,
                Login = login,
                Name = name,
                Email = email,
                AvatarUrl = BaseUri + "avatars/" + login,
                OwnedPrivateRepos = data.Repositories.Count(r => r.Private && r.Owner == login),
                Plan = new { PrivateRepos = privateReposInPlan }
            };
        }

        object FindAccountJson(string login)
        {
            var user = data.FindUser(login);
            if (user != null)
                return AccountJson(user.Id, user.Login, user.Name, user.Email, user.PrivateRepos);
            var organization = data.FindOrganization(login);
            return organization == null ? null
                : AccountJson(organization.Id, organization.Login, organization.Name, organization.Email, organization.PrivateRepos);
        }

        object RepositoryJson(RepositoryRecord repository)
        {
            var parent = repository.Parent == null ? null : data.FindRepository(repository.Parent);
            var head = File.ReadAllText(Path.Combine(RepositoryPath(repository), "HEAD")).Trim();
            // Only these fields are given; the real repository answer has many more, such as
            // ssh_url and timestamps.
            return new
            {
                repository.Id,
                repository.Name,
                repository.FullName,
                repository.Description,
                Owner = FindAccountJson(repository.Owner),
                repository.Private,
                Fork = parent != null,
                Parent = parent == null ? null : RepositoryJson(parent),
                HtmlUrl = BaseUri + repository.FullName,
                CloneUrl = BaseUri + repository.FullName + ".git",
                DefaultBranch = head.StartsWith("ref: refs/heads/", StringComparison.Ordinal) ? head.Substring("ref: refs/heads/".Length) : null,
                repository.HasIssues,
                repository.HasWiki,
                repository.HasDownloads
            };
        }

        object PullRequestJson(PullRequestRecord pullRequest)
        {
            var repository = data.FindRepository(pullRequest.Repository);
            var headRepository = data.FindRepository(pullRequest.HeadRepository);
            return new
            {
                pullRequest.Number,
                pullRequest.Title,
                pullRequest.Body,
                pullRequest.State,
                HtmlUrl = BaseUri + pullRequest.Repository + "/pull/" + pullRequest.Number,
                Head = new { Ref = pullRequest.Head, Label = headRepository.Owner + ":" + pullRequest.Head, Repo = RepositoryJson(headRepository) },
                Base = new { Ref = pullRequest.Base, Label = repository.Owner + ":" + pullRequest.Base, Repo = RepositoryJson(repository) }
            };
        }

        // One page of a list (per_page, default 30; page, from 1) with a Link header to the next page.
        object Page(HttpListenerRequest request, HttpListenerResponse response, IEnumerable<object> items)
        {
            int perPage, page;
            if (!int.TryParse(request.QueryString["per_page"], out perPage) || perPage < 1 || perPage > 100)
                perPage = 30;
            if (!int.TryParse(request.QueryString["page"], out page) || page < 1)
                page = 1;
            var all = items.ToList();
            // Only rel="next" goes into the Link header. The real API also gives last, and first
            // and prev on later pages.
            if (all.Count > page * perPage)
            {
                var query = request.QueryString.AllKeys.Where(k => k != null && k != "page")
                    .Select(k => k + "=" + Uri.EscapeDataString(request.QueryString[k]))
                    .Concat(new[] { "page=" + (page + 1) });
                response.AddHeader("Link", "<" + BaseUri + request.Url.AbsolutePath.TrimStart('/') + "?" + string.Join("&", query) + ">; rel=\"next\"");
            }
            return all.Skip((page - 1) * perPage).Take(perPage).ToList();
        }

        void ServeGit(HttpListenerRequest request, HttpListenerResponse response, string owner, string name, string rest)
        {
            // Git is served over HTTP only; there is no SSH endpoint, so keys stored through
            // user/keys never authenticate anything here.
            var user = Authenticate(request, false);
            var push = rest == "git-receive-pack" || request.QueryString["service"] == "git-receive-pack";
            RepositoryRecord repository;
            lock (data)
            {
                repository = data.FindRepository(owner, name);
                if (user == null && (push || (repository != null && repository.Private)))
                {
                    var error = new ServiceError(401, "Requires authentication");
                    error.Headers["WWW-Authenticate"] = "Basic realm=\"HostingService\"";
                    throw error;
                }
                if (repository == null || !CanRead(user, repository))
                    throw NotFound();
                if (push && !IsMember(user, repository.Owner))
                    throw new ServiceError(403, "Permission to " + repository.FullName + " denied to " + user.Login + ".");
            }

            var startInfo = new ProcessStartInfo("git", "http-backend")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var environment = startInfo.Environment;
            environment.Remove("GIT_DIR");
            environment["GIT_PROJECT_ROOT"] = repositoriesFolder;
            environment["GIT_HTTP_EXPORT_ALL"] = "1";
            environment["PATH_INFO"] = "/" + repository.FullName + ".git/" + rest;
            environment["REQUEST_METHOD"] = request.HttpMethod;
            environment["QUERY_STRING"] = request.Url.Query.TrimStart('?');
            environment["CONTENT_TYPE"] = request.ContentType ?? "";
            environment["REMOTE_ADDR"] = request.RemoteEndPoint.Address.ToString();
            if (request.HasEntityBody && request.ContentLength64 >= 0)
                environment["CONTENT_LENGTH"] = request.ContentLength64.ToString();
            if (user != null)
                environment["REMOTE_USER"] = user.Login;
            if (request.Headers["Content-Encoding"] != null)
                environment["HTTP_CONTENT_ENCODING"] = request.Headers["Content-Encoding"];
            if (request.Headers["Git-Protocol"] != null)
                environment["GIT_PROTOCOL"] = request.Headers["Git-Protocol"];

            using (var process = Process.Start(startInfo))
            {
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                        Console.Error.WriteLine("git http-backend: " + e.Data);
                };
                process.BeginErrorReadLine();
                var input = Task.Run(() =>
                {
                    try
                    {
                        using (var stdin = process.StandardInput.BaseStream)
                            request.InputStream.CopyTo(stdin);
                    }
                    catch (IOException)
                    {
                        // http-backend stopped reading; its answer says why.
                    }
                });

                var output = process.StandardOutput.BaseStream;
                var hasLength = false;
                string line;
                while (!string.IsNullOrEmpty(line = ReadLine(output)))
                {
                    var colon = line.IndexOf(':');
                    var key = line.Substring(0, colon).Trim();
                    var value = line.Substring(colon + 1).Trim();
                    if (key.Equals("Status", StringComparison.OrdinalIgnoreCase))
                        response.StatusCode = int.Parse(value.Split(' ')[0]);
                    else if (key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        response.ContentType = value;
                    else if (key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        response.ContentLength64 = long.Parse(value);
                        hasLength = true;
                    }
                    else
                        response.AddHeader(key, value);
                }
                response.SendChunked = !hasLength;
                output.CopyTo(response.OutputStream);
                input.Wait();
                process.WaitForExit();
            }
        }

        // One CGI header line without its line end; null at the end of the output.
        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
                bytes.Add((byte)b);
            if (b == -1 && bytes.Count == 0)
                return null;
            return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        string RepositoryPath(RepositoryRecord repository)
        {
            return Path.Combine(repositoriesFolder, repository.Owner, repository.Name + ".git");
        }

        void CreateBareRepository(RepositoryRecord repository)
        {
            var path = RepositoryPath(repository);
            if (!Directory.Exists(path) && RunGit("init", "--bare", "--quiet", path) != 0)
                throw new InvalidOperationException("git init --bare failed for " + path);
        }

        bool BranchExists(RepositoryRecord repository, string branch)
        {
            return RunGit("--git-dir=" + RepositoryPath(repository), "rev-parse", "--verify", "--quiet", "refs/heads/" + branch) == 0;
        }

        static int RunGit(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("git", string.Join(" ", arguments.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static JObject ReadBody(HttpListenerRequest request)
        {
            var text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
            catch (JsonException)
            {
                throw new ServiceError(400, "Problems parsing JSON");
            }
        }

        static void WriteJson(HttpListenerResponse response, int status, object body)
        {
            Write(response, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, ServiceData.JsonSettings)));
        }

        static void Write(HttpListenerResponse response, int status, string contentType, byte[] content)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }

        static ServiceError NotFound()
        {
            return new ServiceError(404, "Not Found");
        }

        static ServiceError Invalid(string resource, string field, string code, string message)
        {
            return new ServiceError(422, "Validation Failed")
            {
                Errors = new[] { new { Resource = resource, Field = field, Code = code, Message = message } }
            };
        }
    }

    // An error answer: the status, {"message": ..., "errors": [...]} and extra headers.
    public class ServiceError : Exception
    {
        public ServiceError(int status, string message)
            : base(message)
        {
            Status = status;
        }

        public int Status { get; private set; }
        public object Errors { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
    }
}

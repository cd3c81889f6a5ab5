// Stand-in for the hosting service: the accounts, repositories and pull requests it keeps, in the data file
// <data folder>/data.json (snake_case JSON; see README.md). Each repository's content is a bare git repository
// under <data folder>/repositories/<owner>/<name>.git.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace HostingService
{
    public class ServiceData
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented
        };

        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<OrganizationRecord> Organizations { get; set; } = new List<OrganizationRecord>();
        public List<RepositoryRecord> Repositories { get; set; } = new List<RepositoryRecord>();
        public List<PullRequestRecord> PullRequests { get; set; } = new List<PullRequestRecord>();

        // A missing file is written with one sample user ("user"/"password") in one organization ("org").
        public static ServiceData Load(string path)
        {
            if (!File.Exists(path))
            {
                var sample = new ServiceData();
                sample.Users.Add(new UserRecord { Login = "user", Password = "password", Name = "Sample User", Email = "user@example.com", PrivateRepos = 5 });
                sample.Organizations.Add(new OrganizationRecord { Login = "org", Name = "Sample Organization", Members = { "user" }, PrivateRepos = 10 });
                sample.Save(path);
            }
            var data = JsonConvert.DeserializeObject<ServiceData>(File.ReadAllText(path), JsonSettings);
            foreach (var record in data.Users.Cast<IRecord>().Concat(data.Organizations).Concat(data.Repositories).Concat(data.Users.SelectMany(u => u.SshKeys)))
            {
                if (record.Id == 0)
                    record.Id = data.NextId();
            }
            return data;
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this, JsonSettings));
        }

        public int NextId()
        {
            return Users.Cast<IRecord>().Concat(Organizations).Concat(Repositories).Concat(Users.SelectMany(u => u.SshKeys))
                .Select(r => r.Id).DefaultIfEmpty(0).Max() + 1;
        }

        public UserRecord FindUser(string login)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        public OrganizationRecord FindOrganization(string login)
        {
            return Organizations.FirstOrDefault(o => string.Equals(o.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        public RepositoryRecord FindRepository(string owner, string name)
        {
            return Repositories.FirstOrDefault(r => string.Equals(r.Owner, owner, StringComparison.OrdinalIgnoreCase)
                && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public RepositoryRecord FindRepository(string fullName)
        {
            var parts = fullName.Split('/');
            return parts.Length == 2 ? FindRepository(parts[0], parts[1]) : null;
        }
    }

    public interface IRecord
    {
        int Id { get; set; }
    }

    public class UserRecord : IRecord
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        // "sms" or "app" when the account has two-factor sign-in; then every API request needs TwoFactorCode.
        public string TwoFactor { get; set; }
        public string TwoFactorCode { get; set; }
        // The plan's number of private repositories.
        public int PrivateRepos { get; set; }
        public List<KeyRecord> SshKeys { get; set; } = new List<KeyRecord>();
    }

    public class OrganizationRecord : IRecord
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public List<string> Members { get; set; } = new List<string>();
        public int PrivateRepos { get; set; }
    }

    public class RepositoryRecord : IRecord
    {
        public int Id { get; set; }
        public string Owner { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Private { get; set; }
        // "owner/name" of the repository this one is a fork of.
        public string Parent { get; set; }
        public bool HasIssues { get; set; } = true;
        public bool HasWiki { get; set; } = true;
        public bool HasDownloads { get; set; } = true;

        [JsonIgnore]
        public string FullName
        {
            get { return Owner + "/" + Name; }
        }
    }

    public class PullRequestRecord
    {
        public int Number { get; set; }
        // "owner/name" of the repository the request is filed against; the head branch lives in HeadRepository.
        public string Repository { get; set; }
        public string HeadRepository { get; set; }
        public string Head { get; set; }
        public string Base { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string State { get; set; } = "open";
    }

    public class KeyRecord : IRecord
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
    }
}

/*
 * Repository factory that never opens or creates anything: both methods return null.
 */
using LibGit2Sharp;

namespace GitHub.SampleData
{
    public class RepositoryFactoryDesigner : IRepositoryFactory
    {
        public IRepository CreateRepository(string path)
        {
            return null;
        }

        public IRepository InitRepository(string path)
        {
            return null;
        }
    }
}

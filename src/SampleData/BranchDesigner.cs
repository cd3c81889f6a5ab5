/*
 * Branch model whose base is given a fresh repository view model, which is never disposed.
 */
using GitHub.Models;

namespace GitHub.SampleData
{
    public class BranchDesigner : OldBranchModel
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification="We don't care about design models")]
        public BranchDesigner() : base(new RepositoryViewModelDesigner())
        {
        }
    }
}

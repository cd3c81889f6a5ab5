using System;

namespace GitHub.Models
{
    /// <summary>
    /// Provides the model that hold information about the current repository HEAD
    /// </summary>
    public class HeadModel : IHeadModel, IEquatable<IHeadModel>
    {
        public Sha TipSha { get; private set; }
        public IBranchModel Branch { get; private set; }
        public bool IsDetached { get; private set; }
        public string DisplayName { get; private set; }

        public HeadModel(Sha tipSha, IBranchModel branch, bool isDetached)
        {
            TipSha = tipSha;
            Branch = branch;
            IsDetached = isDetached;
            // When detached the name comes from TipSha, otherwise from Branch, so Branch must be
            // non-null for an attached head and TipSha for a detached one.
            DisplayName = IsDetached ? "Detached head: " + TipSha.ShortSha : Branch.Name;
        }

        static System.Collections.IStructuralEquatable GetStructuralEquatable(IHeadModel model)
        {
            // Equality and hash use full SHA, branch and detached flag; DisplayName is derived
            // from these, so it is left out. An unborn head has no TipSha and compares by a null SHA.
            return Tuple.Create(model.TipSha?.FullSha, model.Branch, model.IsDetached);
        }

        public override int GetHashCode()
        {
            return GetStructuralEquatable(this).GetHashCode();
        }

        public bool Equals(IHeadModel other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            return GetStructuralEquatable(this).Equals(GetStructuralEquatable(other));
        }

        public override bool Equals(object obj)
        {
            // Objects that are not IHeadModel, and null, compare unequal.
            return Equals(obj as IHeadModel);
        }
    }
}

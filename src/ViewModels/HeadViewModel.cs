/*
 * A read-only wrapper exposing an IHeadModel's fields, with equality delegated to the wrapped
 * model.
 */
using System;
using GitHub.Models;
using GitHub.Helpers;

namespace GitHub.ViewModels
{
    public class HeadViewModel : IEquatable<HeadViewModel>
    {
        readonly IHeadModel model;

        public bool IsDetached { get { return model.IsDetached; } }
        public Sha TipSha { get { return model.TipSha; } }
        public IBranchModel Branch { get { return model.Branch; } }
        public string DisplayName { get { return model.DisplayName; } }

        public HeadViewModel(IHeadModel model)
        {
            Ensure.ArgumentNotNull(model, nameof(model));
            this.model = model;
        }

        public override bool Equals(object obj)
        {
            // The `as` cast yields null for other types, which the typed overload treats as
            // unequal.
            return Equals(obj as HeadViewModel);
        }

        public bool Equals(HeadViewModel other)
        {
            // Two wrappers are equal when their models are equal, matching GetHashCode.
            return other != null && model.Equals(other.model);
        }

        public override int GetHashCode()
        {
            return model.GetHashCode();
        }
    }
}

using LibGit2Sharp;

namespace GitHub.Helpers
{
    /// <summary>
    /// The repository's HEAD as read after a checkout: the branch it points at (the branch that
    /// HEAD itself stands for when it is detached) and whether it is detached.
    /// </summary>
    public class Head
    {
        public Head(Branch headBranch, bool isDetachedHead)
        {
            HeadBranch = headBranch;
            IsDetachedHead = isDetachedHead;
        }

        public Branch HeadBranch { get; private set; }
        public bool IsDetachedHead { get; private set; }
    }
}

/*
 * A FileDiff for a committed or uncommitted file that adds nothing beyond the base and
 * IEmptyFileDiff.
 */
namespace GitHub.Models
{
    public class EmptyFileDiff : FileDiff, IEmptyFileDiff
    {
        public EmptyFileDiff(CommittedFile committedFile)
            : base(committedFile)
        { }

        public EmptyFileDiff(UncommittedFile uncommittedFile)
            : base(uncommittedFile)
        { }
    }
}

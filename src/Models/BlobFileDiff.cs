/*
 * Binary-file diff with nothing beyond FileDiff; each constructor hands its file straight to the
 * base.
 */
namespace GitHub.Models
{
    public class BlobFileDiff : FileDiff, IBlobFileDiff
    {
        public BlobFileDiff(CommittedFile committedFile)
            : base(committedFile)
        { }

        public BlobFileDiff(UncommittedFile uncommittedFile)
            : base(uncommittedFile)
        { }
    }
}

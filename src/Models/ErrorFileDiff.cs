/*
 * A FileDiff for a committed or uncommitted file that also carries an error message for display.
 * The message is optional and stays null when it is left out.
 */
namespace GitHub.Models
{
    public class ErrorFileDiff : FileDiff, IErrorFileDiff
    {
        public string ErrorMessage { get; private set; }

        public ErrorFileDiff(CommittedFile committedFile, string errorMessage = null)
            : base(committedFile)
        { 
            ErrorMessage = errorMessage;
        }

        public ErrorFileDiff(UncommittedFile uncommittedFile, string errorMessage = null)
            : base(uncommittedFile)
        {
            ErrorMessage = errorMessage;
        }
    }
}

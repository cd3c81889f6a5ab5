/*
 * Represents "None" in a gitignore template choice. It has no file and cannot be copied, so CopyTo
 * does nothing.
 */
namespace GitHub.Models
{
    public class EmptyIgnoreTemplate : ReactiveUI.ReactiveObject, IGitIgnoreTemplate
    {
        public string Name
        {
            get { return "None"; }
        }

        public string FilePath
        {
            get { return string.Empty; }
        }

        public bool CanCopy
        {
            get { return false; }
        }

        /// <summary>
        /// These are plain auto-properties, so setting them raises no ReactiveObject change
        /// notification.
        /// </summary>
        public bool IsSelected { get; set; }
        public bool IsRecommended { get; set; }

        public void CopyTo(string target, bool overwrite)
        {
        }
    }
}

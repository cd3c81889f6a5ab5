/*
 * Text and style of one diff line, with styles for added, deleted, context, header and conflict
 * lines.
 */
namespace GitHub.ViewModels
{
    public partial class DiffLine
    {
        public DiffLineStyle Style {get; set; }
        public string Text { get; set; }
    }

    public enum DiffLineStyle
    {
        Added, 
        Deleted, 
        Context, 
        Header,
        Conflict
    }
}

/*
 * Source list grouping; GitHub is the default value, being first.
 */
namespace GitHub.ViewModels
{
    public enum SourceListGroup
    {
        GitHub,
        Enterprise,
        Other
    }
}

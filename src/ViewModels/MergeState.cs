/*
 * Merge availability: can merge, cannot merge, or Processing.
 */
namespace GitHub.ViewModels
{
    public enum MergeState
    {
        CanMerge,
        CannotMerge,
        Processing
    }
}

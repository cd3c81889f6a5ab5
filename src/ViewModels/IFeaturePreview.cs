/*
 * Property-changed source with debug and staff mode flags, where toggling staff mode returns a
 * bool.
 */
using System.ComponentModel;

namespace GitHub.ViewModels
{
    public interface IFeaturePreview : INotifyPropertyChanged
    {
        bool ToggleStaffMode();
        bool IsStaffModeEnabled { get; }
        bool IsDebug { get; }
    }
}

/*
 * Extends the Caliburn.Micro screen lifecycle interfaces with a settable back-button flag, a
 * Cancel operation and a settable, untyped Parent.
 */
using Caliburn.Micro;

namespace GitHub.Extensions
{
    public interface IModalScreen : IScreen, IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose, INotifyPropertyChangedEx
    {
        bool ShowBackButton { get; set; }
        void Cancel();
        object Parent { get; set; }
    }
}
